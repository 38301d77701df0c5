// Stand-in of the NGUI plug-in (button, toggle, input, popup list, slider): written from the app's calls,
// not a copy of NGUI. Input arrives as messages on the tapped object (OnClick), as NGUI's camera sends them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tap on an object that holds toggles and buttons: the toggles change first, then the buttons'
/// onClick run (the app's click handlers read the new toggle value). The first of them to get the
/// OnClick message does the whole tap; the others skip that same message.
/// </summary>
static class NGUIClick
{
    internal static void Dispatch(MonoBehaviour first)
    {
        var go = first.gameObject;
        var toggles = go.GetComponents<UIToggle>();
        var buttons = go.GetComponents<UIButton>();
        foreach (var t in toggles) if (t != first) t._skipClickFrame = Time.frameCount;
        foreach (var b in buttons) if (b != first) b._skipClickFrame = Time.frameCount;
        foreach (var t in toggles) if (t) t.Click();
        foreach (var b in buttons) if (b) b.Click();
    }
    internal static bool Skip(ref int frame)
    {
        bool skip = frame == Time.frameCount;
        frame = -1;
        return skip;
    }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormalSprite;
    [NonSerialized] internal int _skipClickFrame = -1;

    public string normalSprite { get => mNormalSprite; set => mNormalSprite = value; }
    public bool isEnabled { get => enabled; set => enabled = value; }

    protected virtual void OnClick()
    {
        if (NGUIClick.Skip(ref _skipClickFrame)) return;
        NGUIClick.Dispatch(this);
    }
    internal void Click()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    internal static readonly List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted;
    [NonSerialized] internal int _skipClickFrame = -1;

    /// <summary>Before Start, setting it only chooses the starting state; after, it changes the state (a group keeps one on).</summary>
    public bool value
    {
        get => mStarted ? mIsActive : startsActive;
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone) Set(value);
        }
    }

    // a copy made by Instantiate starts afresh from startsActive, as the engine's serialized copy would
    void Awake() { mStarted = false; }
    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    public void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    public void Set(bool state, bool notify = true)
    {
        if (!mStarted) { mIsActive = state; startsActive = state; return; }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (var t in list.ToArray())
                if (t != this && t && t.group == group) t.Set(false);
        mIsActive = state;
        if (notify && current == null)
        {
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    protected virtual void OnClick()
    {
        if (NGUIClick.Skip(ref _skipClickFrame)) return;
        NGUIClick.Dispatch(this);
    }
    internal void Click() { if (enabled) value = !value; }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public UILabel label;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mValue = "";

    /// <summary>Setting a new text shows it on the label and runs onChange.</summary>
    public string value
    {
        get => mValue;
        set
        {
            value ??= "";
            if (mValue == value) return;
            mValue = value;
            if (label) label.text = value;
            if (current == null)
            {
                current = this;
                try { EventDelegate.Execute(onChange); }
                finally { current = null; }
            }
        }
    }

    /// <summary>The user pressed return: runs onSubmit with UIInput.current set.</summary>
    public void Submit()
    {
        if (!gameObject.activeInHierarchy || current != null) return;
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;
    [NonSerialized] bool mExecuting;

    /// <summary>The chosen item; choosing another runs onChange with UIPopupList.current set.</summary>
    public string value
    {
        get => mSelectedItem;
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (value == null || mExecuting) return;
            mExecuting = true;
            var old = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = old; mExecuting = false; }
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    /// <summary>0..1; a change runs onChange with UIProgressBar.current set.</summary>
    public float value
    {
        get => mValue;
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}

public class UISlider : UIProgressBar { }
