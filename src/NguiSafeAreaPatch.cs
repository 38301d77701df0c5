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
        UIAnchor m_Anchor = gameObject.GetComponent<UIAnchor>();
        Vector2 m_Vector2 = m_Anchor.pixelOffset;
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();

        switch (m_Anchor.side)
        {
            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                m_Anchor.pixelOffset.Set(m_Vector2.x, m_Vector2.y);
                break;
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                m_Anchor.pixelOffset.Set(m_Vector2.x, m_Vector2.y);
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
        RemoveTouchEvent();
    }

    void OnDestroy()
    {
        RemoveTouchEvent();
    }

    private void RemoveTouchEvent()
    {
        MaterialControl.SwitchOrientationEvent -= MaterialControl_SwitchOrientationEvent;
    }

    void Awake()
    {
        UIAnchor m_Anchor = gameObject.GetComponent<UIAnchor>();

        if (m_Anchor != null)
        {
            SetUIAnchorOffset(m_Anchor);
        }
    }

    //Refresh swith di and le (设置安全区中出现的UIAnchor（Ngui）)
    private void SetUIAnchorOffset(UIAnchor anchor)
    {
        Vector2 m_Vector2 = anchor.pixelOffset;
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();


        switch (anchor.side)
        {
            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                anchor.pixelOffset.Set(m_Vector2.x, m_Vector2.y - topOffsetY);
                break;
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                anchor.pixelOffset.Set(m_Vector2.x, m_Vector2.y + bottomOffsetY);
                break;
            case UIAnchor.Side.Left:
            case UIAnchor.Side.Right:
                break;
            default:
                break;
        }
    }
}
