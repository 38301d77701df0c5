// Stand-in of the NGUI plug-in (grid, scroll view, tweens): written from the app's calls, not a copy of NGUI.
// The grid lays its children out in cells, the scroll view moves its content against its panel's clip
// region, and a tween moves towards its end value over its duration with Time.deltaTime.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = false;
    bool mReposition;

    /// <summary>Lays the children out at the next Update.</summary>
    public bool repositionNow { get => mReposition; set { if (value) mReposition = true; } }

    protected virtual void Start() => Reposition();
    protected virtual void Update() { if (mReposition) Reposition(); }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        foreach (Transform t in transform)
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        switch (sorting)
        {
            case Sorting.Alphabetic: list = list.OrderBy(t => t.name, StringComparer.Ordinal).ToList(); break;
            case Sorting.Horizontal: list = list.OrderBy(t => t.localPosition.x).ToList(); break;
            case Sorting.Vertical: list = list.OrderByDescending(t => t.localPosition.y).ToList(); break;
        }
        return list;
    }

    /// <summary>The index-th child of the laid-out list (null past its end).</summary>
    public Transform GetChild(int index)
    {
        var list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    /// <summary>Rows (Horizontal) or columns (Vertical) of cellWidth x cellHeight from the top left, maxPerLine a line (0: one line).</summary>
    public virtual void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (var t in GetChildList())
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

/// <summary>Content dragged inside the clip region of the panel on the same object. Drag it with the
/// messages OnDragStart, OnDrag(Vector2 delta), OnDragEnd (the host sends them to this object).</summary>
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (!mPanel) mPanel = GetComponent<UIPanel>() ?? gameObject.AddComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>The widgets under this object, in its own space (widgets are centred on their position).</summary>
    public Bounds bounds
    {
        get
        {
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (var w in GetComponentsInChildren<UIWidget>())
            {
                float hw = w.width * 0.5f, hh = w.height * 0.5f;
                foreach (var corner in new[] { new Vector3(-hw, -hh), new Vector3(hw, hh), new Vector3(-hw, hh), new Vector3(hw, -hh) })
                {
                    var p = transform.InverseTransformPoint(w.transform.TransformPoint(corner));
                    if (!any) { min = max = p; any = true; }
                    else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public void UpdateScrollbars(bool recalculateBounds) { }

    /// <summary>Moves the content; the clip region stays where it is on screen.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var co = panel.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        panel.clipOffset = co;
    }

    public void RestrictWithinBounds()
    {
        var b = bounds;
        var offset = panel.CalculateConstrainOffset(b.min, b.max);
        if (movement == Movement.Horizontal) offset.y = 0;
        else if (movement == Movement.Vertical) offset.x = 0;
        if (offset.sqrMagnitude > 0.1f) MoveRelative(offset);
    }

    void OnDragStart() { onDragStarted?.Invoke(); }
    void OnDrag(Vector2 delta)
    {
        var d = new Vector3(delta.x, delta.y, 0);
        if (movement == Movement.Horizontal) d.y = 0;
        else if (movement == Movement.Vertical) d.x = 0;
        MoveRelative(d);
    }
    void OnDragEnd()
    {
        if (restrictWithinPanel) RestrictWithinBounds();
        onDragFinished?.Invoke();
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }
    public static UITweener current;

    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime;
    float mDuration;
    float mAmountPerDelta = 1000f;
    float mFactor;

    public float amountPerDelta
    {
        get
        {
            if (duration == 0f) return 1000f;
            if (mDuration != duration) { mDuration = duration; mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta); }
            return mAmountPerDelta;
        }
    }

    protected virtual void Start() => Update();

    protected void Update()
    {
        float delta = Time.deltaTime, time = Time.time;
        if (!mStarted) { delta = 0; mStarted = true; mStartTime = time + delay; }
        if (time < mStartTime) return;
        mFactor += duration == 0f ? (mAmountPerDelta < 0 ? -1f : 1f) : amountPerDelta * delta;
        if (style == Style.Loop) { if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor); }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
        }
        // the last step lands on the end value (a fixed frame step may stop just short of it)
        if (style == Style.Once && (duration == 0f || mFactor >= 1f - 1e-4f && mAmountPerDelta > 0 || mFactor <= 1e-4f && mAmountPerDelta < 0))
        {
            mFactor = mAmountPerDelta > 0 ? 1f : 0f;
            OnUpdate(mFactor, true);
            enabled = false;
            if (current != this)
            {
                var before = current;
                current = this;
                try { EventDelegate.Execute(onFinished); }
                finally { current = before; }
            }
        }
        else OnUpdate(Mathf.Clamp01(mFactor), false);
    }

    public void PlayForward() => Play(true);
    public void PlayReverse() => Play(false);
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        if (!enabled) { enabled = true; mStarted = false; }
        Update();
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    // added to a blank placeholder at run time: both ends start at the current position (as when added
    // in the editor) and it waits for Play, as the app's show/hide tweens do in its scenes
    void Awake()
    {
        if (!gameObject.isPlaceholder || from != Vector3.zero || to != Vector3.zero) return;
        from = to = transform.localPosition;
        enabled = false;
    }

    public Vector3 value { get => transform.localPosition; set => transform.localPosition = value; }
    protected override void OnUpdate(float factor, bool isFinished) => value = from * (1f - factor) + to * factor;
}
