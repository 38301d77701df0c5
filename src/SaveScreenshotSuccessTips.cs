using UnityEngine;

/// <summary>
/// Hides the save-success tip three seconds after it is shown.
/// </summary>
public class SaveScreenshotSuccessTips : MonoBehaviour
{
    private float _timer;
    // Use this for initialization
    void Start()
    {

    }

    void OnEnable()
    {
        // Reset on each enable so every showing gets the full three seconds.
        _timer = 0;
    }
	
    // Update is called once per frame
    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer > 3f)
        {
            gameObject.SetActive(false);
        }
    }


}
