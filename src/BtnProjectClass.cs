using UnityEngine;


/// <summary>
/// 方案种类的按钮
/// </summary>
public class BtnProjectClass : MonoBehaviour
{


	/// <summary>
	/// 方案类型编号
	/// </summary>

	public string _projectClassId;


	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
