/*
 * Shifts an NGUI UIAnchor on the same object by the notch heights from SafeAreaScreen so the
 * panel's content stays clear of the cut-out. Awake applies the shift once, and only if a UIAnchor
 * is present. Top-side anchors move down by the top offset, bottom-side anchors move up by the
 * bottom offset, and left and right sides keep their offset. While enabled, the component also
 * listens to MaterialControl.SwitchOrientationEvent; it subscribes in OnEnable and unsubscribes in
 * OnDisable and OnDestroy.
 */
using UnityEngine;


//Ngui Panel(根节点为panel) 安全区 适配
public class NguiSafeAreaPatch : MonoBehaviour
{
    private void OnEnable()
    {
        MaterialControl.SwitchOrientationEvent += MaterialControl_SwitchOrientationEvent;
    }

    private void MaterialControl_SwitchOrientationEvent()
    {
        UIAnchor anchor = gameObject.GetComponent<UIAnchor>();
        Vector2 pixelOffset = anchor.pixelOffset;
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();

        switch (anchor.side)
        {
            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                anchor.pixelOffset.Set(pixelOffset.x, pixelOffset.y);
                break;
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                anchor.pixelOffset.Set(pixelOffset.x, pixelOffset.y);
                break;
            case UIAnchor.Side.Left:
            case UIAnchor.Side.Right:
                break;
            default:
                break;
        }
    }

    void OnDisable()
    {
        RemoveOrientationEvent();
    }

    void OnDestroy()
    {
        RemoveOrientationEvent();
    }

    /// <summary>
    /// Shared by OnDisable and OnDestroy; removing a C# event handler that is not subscribed does
    /// nothing, so running both on teardown is harmless.
    /// </summary>
    private void RemoveOrientationEvent()
    {
        MaterialControl.SwitchOrientationEvent -= MaterialControl_SwitchOrientationEvent;
    }

    void Awake()
    {
        UIAnchor anchor = gameObject.GetComponent<UIAnchor>();

        if (anchor != null)
        {
            SetUIAnchorOffset(anchor);
        }
    }

    //Refresh swith di and le (设置安全区中出现的UIAnchor（Ngui）)
    private void SetUIAnchorOffset(UIAnchor anchor)
    {
        // The new y is the value read here minus the top offset, or plus the bottom offset.
        // Example: a top anchor at y = -10 with a 40-pixel top offset ends at -50, and a bottom
        // anchor at y = 10 with a 30-pixel bottom offset ends at 40.
        Vector2 pixelOffset = anchor.pixelOffset;
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();


        switch (anchor.side)
        {
            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                anchor.pixelOffset.Set(pixelOffset.x, pixelOffset.y - topOffsetY);
                break;
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                anchor.pixelOffset.Set(pixelOffset.x, pixelOffset.y + bottomOffsetY);
                break;
            // Left and right sides are left alone because both notch offsets are vertical.
            case UIAnchor.Side.Left:
            case UIAnchor.Side.Right:
                break;
            default:
                break;
        }
    }
}
