using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 场景模型文件信息类
/// </summary>
public class FurnitureResourceInfo : MonoBehaviour {

    /// <summary>
    /// 编号
    /// </summary>
    [NonSerialized]
    public String ID;

    /// <summary>
    /// 缩放比例,默认为1
    /// </summary>
    public float _scale = 1.0f;

    /// <summary>
    /// 模型高度
    /// </summary>
    public float _height;

    /// <summary>
    /// 家具样式列表
    /// </summary>
    public List<MeshRenderer> _furnitureMeshRenderer;
    void Awake () {

    }

    void Start () {

    }

    void Update () {

    }
}
