// Stand-in of Unity's uGUI (UnityEngine.EventSystems), written from the app's calls: the pointer
// handler interfaces, the event data and ExecuteEvents, through which the Player delivers taps and drags.
using System;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the uGUI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() => Rect(transform);
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;

        // A UI component needs a RectTransform, as in the engine: a plain Transform is replaced by one in place.
        internal static RectTransform Rect(Transform t)
        {
            if (t == null || t is RectTransform) return t as RectTransform;
            var go = t.gameObject;
            var rt = new RectTransform { localPosition = t.localPosition, localRotation = t.localRotation, localScale = t.localScale };
            rt._gameObject = go;
            rt._parent = t._parent;
            if (t._parent != null) t._parent._children[t._parent._children.IndexOf(t)] = rt;
            foreach (var c in t._children) { c._parent = rt; rt._children.Add(c); }
            t._children.Clear();
            go._components[0] = rt;
            t._destroyed = true;
            return rt;
        }

        // Events keep runtime listeners per component: a clone, which shares the reference, gets its own.
        internal T Own<T>(ref T e) where T : UnityEventBase, new()
        {
            if (e == null || (e._owner != null && !ReferenceEquals(e._owner, this))) e = new T();
            e._owner = this;
            return e;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>
        /// There is no OnDisable override, so current keeps pointing at a disabled system, whereas
        /// Unity passes current to another enabled one or null.
        /// </summary>
        protected override void OnEnable() => current = this;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so none of the engine's per-event-system members
        /// exist here.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position, delta, pressPosition;
        public Camera enterEventCamera;
        public GameObject pointerPress, pointerDrag;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        /// <summary>
        /// Unlike Unity, there are no pointerEnterHandler or pointerExitHandler functors, so enter
        /// and exit events cannot be sent through Execute.
        /// </summary>
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);

        /// <summary>Calls functor on every active and enabled component of target that implements T; true when any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (!target) return false;
            bool any = false;
            foreach (var h in target.GetComponents<T>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                any = true;
                try { functor(h, eventData); }
                catch (Exception e) { Engine.OnError(e); }
            }
            return any;
        }
    }
}
