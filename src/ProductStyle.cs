using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

/// <summary>
/// Only carries _styleId, set from the inspector or by other code.
/// </summary>
public class ProductStyle : MonoBehaviour
{
    public string _styleId;
    
    // Use this for initialization
    void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
    }
}
