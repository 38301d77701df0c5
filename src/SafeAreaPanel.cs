/*
 * Stores the attached RectTransform in Awake, then calls SafeAreaUtils.Get and does not use the
 * rect it returns.
 */
using UnityEngine;
using UnityEngine.UI;

//UGUI 安全区 适配
public class SafeAreaPanel : MonoBehaviour
{
    RectTransform target;

    void Awake()
    {
        target = GetComponent<RectTransform>();
        ApplySafeArea();
    }

    /// <summary>
    /// 刘海屏幕适配
    /// </summary>
    void ApplySafeArea()
    {
        SafeAreaUtils.Get();
    }
}
