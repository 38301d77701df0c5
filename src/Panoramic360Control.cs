using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 360 全景：与 PosterControl 在同一个物体上，保存全景名称、二维码、用到的材质分类和分享信息，
/// 由 PosterControl 在生成海报与分享时读取（和 ScreenshotCapture360 的同名字段对应）。
/// </summary>
public class Panoramic360Control : MonoBehaviour
{
    public InputField _inputPanoramic360NameObj;

    public Image _panoramic360CodeObj;

    public string _shareItemId = "";
    public string _shareTitle = "";
    public string _shareMainImgUrl = "";
    public string _shareWebisteUrl = "";

    //材质分类：材质 id -> 使用该材质的部件名称
    public Dictionary<string, List<string>> materialClass = new Dictionary<string, List<string>>();
    //我的材质分类：我的材质 id -> 使用该材质的部件名称
    public Dictionary<string, List<string>> myMaterialClass = new Dictionary<string, List<string>>();
}
