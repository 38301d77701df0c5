using UnityEngine;

/// <summary>
/// This holds only a class ID that is assigned from outside. The script has no behaviour of its
/// own.
/// </summary>
public class SystemProjectClass : MonoBehaviour {

    public string _projectClassId;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
