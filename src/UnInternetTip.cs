/*
 * Hides the no-internet tip when its close button is pressed; _timer goes back to zero each time
 * the tip is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using MiniJSON;

public class UnInternetTip : MonoBehaviour {

    private float _timer;

	void Start ()
    {
	}

    void OnEnable()
    {
        _timer = 0;
    }
	
	void Update ()
    {
	}

    public void BtnCloseUnInternetTip()
    {
        gameObject.SetActive(false);
    }
}
