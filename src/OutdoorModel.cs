using UnityEngine;

/// <summary>
/// Holds the logo object and skybox that OutdoorGrid applies when this model loads.
/// </summary>
public class OutdoorModel : MonoBehaviour {
    public GameObject _logoObj;//logo
    public Material _skybox;//天空盒
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    
}
