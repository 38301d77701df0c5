using UnityEngine;

/// <summary>
/// Holds a category id set from outside.
/// </summary>
public class MaterialCategory : MonoBehaviour
{
	public string _categoryId;

	// Use this for initialization
	void Start ()
	{	
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
