// Stand-in of Unity's uGUI (UnityEngine.UI, and Canvas / RectTransformUtility of UnityEngine), written
// from the app's calls: real state and events (Button, Toggle and ToggleGroup, Slider, InputField,
// ScrollRect); graphics only keep what they show (text, sprite, texture, colour, fill).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        /// <summary>
        /// Empty body: Unity rebuilds layouts and canvases here, but this stub changes no sizes or
        /// positions.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen point to rect's local point: with no camera the screen is the canvas plane, else the camera's ray meets rect's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 world = screenPoint;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var n = rect.rotation * Vector3.forward;
                float den = Vector3.Dot(ray.direction, n);
                if (Mathf.Abs(den) < 1e-6f) return false;
                float d = Vector3.Dot(rect.position - ray.origin, n) / den;
                if (d < 0) return false;
                world = ray.GetPoint(d);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// No interactable property sets this, so, unlike Unity, a Selectable is always
        /// interactable while it is active.
        /// </summary>
        bool m_Interactable = true;
        public virtual bool IsInteractable() => m_Interactable && IsActive();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        UnityEvent m_OnClick = new UnityEvent();
        public UnityEvent onClick { get => Own(ref m_OnClick); set => m_OnClick = value; }
        /// <summary>
        /// PointerEventData has no button here, so any click raises onClick, whereas Unity's Button
        /// reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool m_IsOn;
        ToggleGroup m_Group;
        UnityEvent<bool> m_OnValueChanged = new UnityEvent<bool>();
        public UnityEvent<bool> onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => m_Group;
            set { if (m_Group) m_Group.Unregister(this); m_Group = value; Join(); }
        }
        void Join()
        {
            if (!m_Group) return;
            m_Group.Register(this);
            if (m_IsOn && IsActive()) m_Group.NotifyToggleOn(this, true);
        }
        protected override void OnEnable() => Join();
        protected override void OnDisable() { if (m_Group) m_Group.Unregister(this); }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // in an active group that may not be left empty, the last toggle on stays on
            if (m_Group && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, notify);
            }
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        bool m_AllowSwitchOff;
        List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void Unregister(Toggle t) => m_Toggles.Remove(t);
        List<Toggle> Members => m_Toggles.Where(t => t && t.group == this && t.IsActive()).ToList();
        public bool AnyTogglesOn() => Members.Any(t => t.isOn);
        internal void NotifyToggleOn(Toggle on, bool notify)
        {
            foreach (var t in Members)
                if (t != on) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        void Start()
        {
            var m = Members;
            if (!m_AllowSwitchOff && m.Count > 0 && !AnyTogglesOn()) m[0].isOn = true;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        /// <summary>
        /// minValue and wholeNumbers have no setters, unlike Unity, so the range always starts at 0
        /// and values are never rounded.
        /// </summary>
        float m_MinValue, m_MaxValue = 1, m_Value;
        bool m_WholeNumbers;
        UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();
        public UnityEvent<float> onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        /// <summary>A horizontal drag moves the handle across the slider's width.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            float w = transform is RectTransform rt && rt.sizeDelta.x > 0 ? rt.sizeDelta.x : 100;
            // Steps by the drag delta over the width (100 when there is no positive width),
            // whereas Unity places the handle at the pointer's position along the slider.
            value = m_Value + eventData.delta.x / w * (m_MaxValue - m_MinValue);
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";
        UnityEvent<string> m_OnValueChanged = new UnityEvent<string>(), m_OnEndEdit = new UnityEvent<string>();
        public UnityEvent<string> onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        /// <summary>Raised when editing ends (the Player: after typing, with the text).</summary>
        public UnityEvent<string> onEndEdit { get => Own(ref m_OnEndEdit); set => m_OnEndEdit = value; }
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    /// <summary>Drags move the content inside the viewport (clamped, no inertia); position changes are reported in LateUpdate.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        RectTransform m_Content, m_Viewport;
        /// <summary>
        /// There are no horizontal or vertical setters, so, unlike Unity, both drag axes stay
        /// enabled.
        /// </summary>
        bool m_Horizontal = true, m_Vertical = true;
        UnityEvent<Vector2> m_OnValueChanged = new UnityEvent<Vector2>();
        Vector2 m_PrevPosition, m_PrevContentSize, m_PrevViewSize;
        bool m_Reported;

        public RectTransform content
        {
            // A placeholder finds or creates Viewport/Content, whereas Unity returns null for an
            // unassigned content.
            get { if (!m_Content && gameObject.isPlaceholder) m_Content = Rect(transform.Find("Viewport/Content")); return m_Content; }
            set => m_Content = value;
        }
        public RectTransform viewport
        {
            get { if (!m_Viewport && gameObject.isPlaceholder) m_Viewport = Rect(transform.Find("Viewport")); return m_Viewport; }
            set => m_Viewport = value;
        }
        public UnityEvent<Vector2> onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }

        RectTransform ViewRect => viewport ? viewport : Rect(transform);

        // content's and view's bounds (min, size) in the content's parent space
        void Bounds(out Vector2 cMin, out Vector2 cSize, out Vector2 vMin, out Vector2 vSize)
        {
            var c = content; var r = c.rect; var s = c.localScale;
            cMin = (Vector2)c.localPosition + new Vector2(r.x * s.x, r.y * s.y);
            cSize = new Vector2(r.width * s.x, r.height * s.y);
            var v = ViewRect; var vr = v.rect;
            Vector2 a = v.TransformPoint(new Vector3(vr.xMin, vr.yMin)), b = v.TransformPoint(new Vector3(vr.xMax, vr.yMax));
            if (c.parent != null) { a = c.parent.InverseTransformPoint(a); b = c.parent.InverseTransformPoint(b); }
            vMin = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            vSize = new Vector2(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        public Vector2 normalizedPosition
        {
            get
            {
                if (!content) return Vector2.zero;
                Bounds(out var cMin, out var cSize, out var vMin, out var vSize);
                float N(float cm, float cs, float vm, float vs) => cs <= vs ? (vm > cm ? 1 : 0) : (vm - cm) / (cs - vs);
                return new Vector2(N(cMin.x, cSize.x, vMin.x, vSize.x), N(cMin.y, cSize.y, vMin.y, vSize.y));
            }
            set
            {
                if (!content) return;
                Bounds(out var cMin, out var cSize, out var vMin, out var vSize);
                var p = content.localPosition;
                p.x += vMin.x - value.x * (cSize.x - vSize.x) - cMin.x;
                p.y += vMin.y - value.y * (cSize.y - vSize.y) - cMin.y;
                content.localPosition = p;
            }
        }

        /// <summary>
        /// Empty: unlike Unity, no drag start is recorded, so OnDrag moves the content by each
        /// delta on its own.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !content) return;
            Bounds(out var cMin, out var cSize, out var vMin, out var vSize);
            var p = content.localPosition;
            if (m_Horizontal && cSize.x > vSize.x) p.x += Mathf.Clamp(cMin.x + eventData.delta.x, vMin.x + vSize.x - cSize.x, vMin.x) - cMin.x;
            if (m_Vertical && cSize.y > vSize.y) p.y += Mathf.Clamp(cMin.y + eventData.delta.y, vMin.y + vSize.y - cSize.y, vMin.y) - cMin.y;
            content.localPosition = p;
        }

        // a placeholder scroll view gets the engine's default Viewport/Content children
        protected override void Awake() { base.Awake(); if (gameObject.isPlaceholder) { _ = viewport; _ = content; } }

        void LateUpdate()
        {
            var c = content;
            if (!c) return;
            var size = c.sizeDelta; var view = ViewRect.sizeDelta; var pos = (Vector2)c.localPosition;
            if (m_Reported && pos == m_PrevPosition && size == m_PrevContentSize && view == m_PrevViewSize) return;
            m_Reported = true; m_PrevPosition = pos; m_PrevContentSize = size; m_PrevViewSize = view;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        ScaleMode m_UiScaleMode;
        /// <summary>
        /// The mode is only stored: unlike Unity's CanvasScaler, this stub never applies a scale
        /// factor to the canvas.
        /// </summary>
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
    }

    /// <summary>
    /// Empty, unlike Unity's GraphicRaycaster, which raycasts the canvas graphics for the event
    /// system.
    /// </summary>
    public class GraphicRaycaster : UIBehaviour { }
}
