using UnityEngine;

/// <summary>
/// 全景提示框：记住当前是哪一种全景（1 = 全景图，2 = 360 全景）。
/// </summary>
public class PanoramicTip : MonoBehaviour
{
    public int _panoramicType;
}
