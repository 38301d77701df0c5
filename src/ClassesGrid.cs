using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 方案类别格子
/// </summary>
public class ClassesGrid : MonoBehaviour
{

	public string _calssId;//类型编号

	/// <summary>
	/// Stored as a string, so it sorts as text unless it is parsed to a number first.
	/// </summary>
	public string _order;//类型排序

    public GameObject _btnDeleteObj;
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
