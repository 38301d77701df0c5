// Stand-in of the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour):
// written from the app's calls. Objects live in a scene list kept by Engine; messages are found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        string _name;
        internal bool _destroyed;

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a)) return IsNull(b);
            return !IsNull(b) && ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? ReferenceEquals(this, ob) : o == null && IsNull(this);
        public override int GetHashCode() => _id;

        public static void Destroy(Object o) { if (o) Engine.QueueDestroy(o); }
        public static void DestroyImmediate(Object o) { if (o) Engine.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // Marks the root of the hierarchy even when given a child. Unity, by contrast, keeps
            // only root objects and ignores a child with a warning.
            if (go) go.transform.root.gameObject._keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static Object Instantiate(Object original, Transform parent)
        {
            var o = Instantiate(original);
            var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) t.SetParent(parent, false);
            return o;
        }
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Cloner.Clone(go);
            if (original is Component c) { var g = Cloner.Clone(c.gameObject); return g.GetComponent(c.GetType()); }
            if (original is Material m) return new Material(m);
            if (original is Texture2D t2) { var n = new Texture2D(t2.width, t2.height); n.SetPixels32(t2.GetPixels32()); n.name = t2.name; return n; }
            // Any other kind of object comes back as the same instance. Unity, by contrast, makes
            // a copy of every object it is given.
            return original;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type t) => FindObjectsOfType(t).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type t)
        {
            var r = new List<Object>();
            foreach (var go in Engine.AllObjects())
                if (go.activeInHierarchy)
                {
                    if (t.IsInstanceOfType(go)) r.Add(go);
                    foreach (var c in go._components) if (t.IsInstanceOfType(c) && !c._destroyed) r.Add(c);
                }
            return r.ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keep;
        internal bool _isAsset;
        /// <summary>A blank placeholder of scene or prefab content (shared/DESIGN.md): GetComponent adds, Find makes children.</summary>
        public bool isPlaceholder;
        internal Scene _scene;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            // Every object starts with a RectTransform. Unity, by contrast, gives a plain
            // Transform to objects made in code.
            var t = new RectTransform();
            t._gameObject = this;
            _components.Add(t);
            if (register) Engine.Register(this);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.ActiveChanged(this, now);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/', 2);
                foreach (var r in Engine.Roots()) if (r.name == parts[0] && r.activeInHierarchy) { var t = r.transform.Find(parts[1]); if (t) return t.gameObject; }
                return null;
            }
            return Engine.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c._gameObject = this;
            _components.Add(c);
            if (isPlaceholder) Placeholders.Fill(c);
            Engine.ComponentAdded(c);
            return c;
        }
        internal void AddRaw(Component c) { c._gameObject = this; _components.Add(c); }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t)
        {
            foreach (var c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) return c;
            if (isPlaceholder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface) return AddComponent(t);
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false)
        {
            var found = Find(this, t, true, includeInactive);   // the object itself is searched even when inactive
            if (found == null && isPlaceholder && !t.IsAbstract && !t.IsInterface) return AddComponent(t);
            return found;
        }
        static Component Find(GameObject g, Type t, bool self, bool inactive)
        {
            if (!self && !inactive && !g.activeInHierarchy) return null;
            foreach (var c in g._components) if (!c._destroyed && t.IsInstanceOfType(c)) return c;
            foreach (var ch in g.transform._children) { var r = Find(ch.gameObject, t, false, inactive); if (r != null) return r; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            Collect(this, r, includeInactive);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> r, bool inactive)
        {
            if (!inactive && !g.activeInHierarchy) return;
            foreach (var c in g._components) if (!c._destroyed && c is T x) r.Add(x);
            foreach (var ch in g.transform._children) Collect(ch.gameObject, r, inactive);
        }

        public void SendMessage(string method) => SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
        public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        /// <summary>
        /// The options argument is ignored, so a message with no receiver passes silently. Unity,
        /// by contrast, logs an error when RequireReceiver finds no receiver.
        /// </summary>
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            foreach (var c in _components.ToArray()) if (c is MonoBehaviour mb && !c._destroyed) Engine.CallMessage(mb, method, value);
        }
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.DontRequireReceiver)
        {
            if (!activeInHierarchy) return;
            SendMessage(method, value, options);
            foreach (var ch in transform._children.ToArray()) ch.gameObject.BroadcastMessage(method, value, options);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb) Engine.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _enabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string method, float time) => Engine.Invoke(this, method, time, -1);

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator _routine;
        internal MonoBehaviour _owner;
        internal bool _done;
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitFor;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float _seconds; public WaitForSeconds(float seconds) { _seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> _isDone = () => true;
        /// <summary>
        /// The progress getter stays internal, so there is no public progress property as on
        /// Unity's AsyncOperation. A new operation reports done by default.
        /// </summary>
        internal Func<float> _progress;
        public bool isDone => _isDone();
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspectorAttribute : Attribute { }
}
