// Stand-in of the NGUI plug-in (widgets, panel, anchor, camera): written from the app's calls, not a copy of NGUI.
// Widgets keep their state in fields (text, colour, texture, size); nothing is drawn.
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;

    public Color color { get => mColor; set => mColor = value; }
    public int width { get => mWidth; set => mWidth = Mathf.Max(value, 2); }
    public int height { get => mHeight; set => mHeight = Mathf.Max(value, 2); }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    public string text { get => mText; set => mText = value ?? ""; }
}

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;
    [SerializeField] float mFillAmount = 1f;
    public Texture mainTexture { get => mTexture; set => mTexture = value; }
    public float fillAmount { get => mFillAmount; set => mFillAmount = Mathf.Clamp01(value); }
}

/// <summary>A clipped area: its clip region (centre x, y and size z, w, in its own space) moved by clipOffset.</summary>
public class UIPanel : MonoBehaviour
{
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);

    public Vector2 clipOffset { get => mClipOffset; set => mClipOffset = value; }
    public Vector4 finalClipRegion => new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);

    /// <summary>How far the rectangle min..max must move to lie within the clip region (a larger rectangle must cover it).</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        var cr = finalClipRegion;
        Vector2 minArea = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
        Vector2 maxArea = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
        Vector2 offset = Vector2.zero;
        float contentX = max.x - min.x, contentY = max.y - min.y;
        float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
        if (contentX > areaX) { float d = contentX - areaX; minArea.x -= d; maxArea.x += d; }
        if (contentY > areaY) { float d = contentY - areaY; minArea.y -= d; maxArea.y += d; }
        if (min.x < minArea.x) offset.x += minArea.x - min.x;
        if (max.x > maxArea.x) offset.x -= max.x - maxArea.x;
        if (min.y < minArea.y) offset.y += minArea.y - min.y;
        if (max.y > maxArea.y) offset.y -= max.y - maxArea.y;
        return new Vector3(offset.x, offset.y, 0f);
    }
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
    public Side side = Side.Center;
    public Vector2 pixelOffset = Vector2.zero;
}

/// <summary>NGUI's input camera: while every UICamera of a UI hierarchy is disabled, that UI takes no taps.</summary>
public class UICamera : MonoBehaviour
{
    /// <summary>For the host: whether a tap on this object reaches it (false when its hierarchy's UICameras are all disabled).</summary>
    public static bool AcceptsInput(GameObject go)
    {
        if (!go) return false;
        var cams = go.transform.root.gameObject.GetComponentsInChildren<UICamera>(true);
        return cams.Length == 0 || cams.Any(c => c.isActiveAndEnabled);
    }
}
