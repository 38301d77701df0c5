// Stand-in of the Unity engine's player loop: the scene's objects, lifecycle messages found by
// reflection, coroutines, Invoke, deferred Destroy and scene loading. The Player (Player/) drives it
// a frame at a time and hands it the scene table; nothing here is a copy of any engine source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float time, float repeat)> _invokes = new();
        static readonly List<(float time, Action action)> _timers = new();
        static readonly List<(Func<bool> done, Action action)> _whenDone = new();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly List<Component> _pendingAwake = new List<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        static int _loading;
        /// <summary>Simulated seconds a frame.</summary>
        public static float FrameStep = 1f / 30f;
        /// <summary>Network and file work in flight (kept by the networking stand-in).</summary>
        public static int PendingIO;
        /// <summary>Builds the root objects of a scene of the app (the Player's scene table); null when the table has none.</summary>
        public static Func<string, bool> SceneBuilder;
        /// <summary>Called after each scene load with its name (the Player fills plain scene values).</summary>
        public static Action<string> SceneLoaded;
        /// <summary>Exceptions thrown by the app's messages and coroutines (printed by the Player, kept by tests).</summary>
        public static Action<Exception> OnError = e => Console.Error.WriteLine(e);
        internal static readonly List<Action> MainThread = new List<Action>();

        // ---------- objects ----------
        internal static void Register(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); if (go._scene == null && SceneManager._active != null) go._scene = SceneManager._active; }
        internal static void Unroot(GameObject go) => _roots.Remove(go);
        public static IEnumerable<GameObject> Roots() => _roots.Where(r => !r._destroyed).ToList();
        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (var r in Roots()) foreach (var g in Walk(r)) yield return g;
        }
        static IEnumerable<GameObject> Walk(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform._children.ToList()) foreach (var x in Walk(c.gameObject)) yield return x;
        }
        static bool InWorld(GameObject go) => !go.transform.root.gameObject._isAsset;
        static List<MonoBehaviour> Behaviours(bool activeOnly = true)
        {
            var r = new List<MonoBehaviour>();
            foreach (var g in AllObjects())
                if (!activeOnly || g.activeInHierarchy)
                    foreach (var c in g._components) if (c is MonoBehaviour mb && !mb._destroyed) r.Add(mb);
            return r;
        }

        // ---------- messages ----------
        public static MethodInfo FindMethod(Type t, string name)
        {
            if (_methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            return _methods[(t, name)] = m;
        }
        internal static object CallMessage(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;   // another message of that name
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && name == "Start") StartCoroutine(mb, e);
                return r;
            }
            catch (TargetInvocationException e) { OnError(e.InnerException); return null; }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!InWorld(c.gameObject) || !(c is MonoBehaviour mb)) return;
            if (_loading > 0) { _pendingAwake.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (!mb._awoken) { mb._awoken = true; CallMessage(mb, "Awake"); }
            if (mb.enabled && !mb._enabledCalled && mb.gameObject.activeInHierarchy && !mb._destroyed) { mb._enabledCalled = true; CallMessage(mb, "OnEnable"); }
        }
        internal static void EnabledChanged(MonoBehaviour mb, bool on)
        {
            if (on) Wake(mb);
            else if (mb._enabledCalled) { mb._enabledCalled = false; CallMessage(mb, "OnDisable"); }
        }
        internal static void ActiveChanged(GameObject go, bool now)
        {
            if (!InWorld(go) || _loading > 0) return;
            foreach (var g in Walk(go).ToList())
            {
                if (g != go && !g._activeSelf) continue;
                if (now && !g.activeInHierarchy) continue;
                foreach (var c in g._components.ToList())
                    if (c is MonoBehaviour mb && !mb._destroyed)
                    {
                        if (now) Wake(mb);
                        else
                        {
                            if (mb._enabledCalled) { mb._enabledCalled = false; CallMessage(mb, "OnDisable"); }
                            _coroutines.RemoveAll(co => co._owner == mb);
                        }
                    }
            }
        }

        /// <summary>Objects made while loading get Awake/OnEnable only once the whole load is wired.</summary>
        public static void BeginLoad() => _loading++;
        public static void EndLoad()
        {
            if (--_loading > 0) return;
            var list = _pendingAwake.ToList();
            _pendingAwake.Clear();
            foreach (var c in list) if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        // ---------- destroy ----------
        internal static void QueueDestroy(Object o) { if (!_destroyQueue.Contains(o)) _destroyQueue.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform._children.ToList()) DestroyNow(ch.gameObject);
                foreach (var c in go._components.ToList()) if (!(c is Transform)) DestroyNow(c);
                go.transform._destroyed = true;
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                _roots.Remove(go);
                go._destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb && InWorld(c.gameObject))
                {
                    if (mb._enabledCalled) { mb._enabledCalled = false; CallMessage(mb, "OnDisable"); }
                    if (mb._awoken) CallMessage(mb, "OnDestroy");
                    _coroutines.RemoveAll(co => co._owner == mb);
                    _invokes.RemoveAll(i => i.mb == mb);
                }
                c._destroyed = true;
                c.gameObject?._components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else o._destroyed = true;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _routine = routine, _owner = owner };
            co._stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            co._waitFor = null;
            while (co._stack.Count > 0)
            {
                var top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { OnError(e); co._stack.Clear(); break; }
                if (!more) { co._stack.Pop(); continue; }
                var cur = top.Current;
                if (top is CustomYieldInstruction) { co._waitFor = NextFrame.Instance; return; }
                switch (cur)
                {
                    case null: co._waitFor = NextFrame.Instance; return;
                    case WaitForSeconds w: co._waitFor = new Until(Time.time + w._seconds); return;
                    case WaitForEndOfFrame: co._waitFor = EndOfFrame.Instance; return;
                    case Coroutine c when !c._done: co._waitFor = c; return;
                    case Coroutine: continue;
                    case AsyncOperation op when !op.isDone: co._waitFor = op; return;
                    case AsyncOperation: continue;
                    case IEnumerator e: co._stack.Push(e); continue;
                    default: co._waitFor = NextFrame.Instance; return;
                }
            }
            co._done = true;
            _coroutines.Remove(co);
        }
        sealed class NextFrame { public static readonly NextFrame Instance = new NextFrame(); }
        sealed class EndOfFrame { public static readonly EndOfFrame Instance = new EndOfFrame(); }
        sealed class Until { public readonly float T; public Until(float t) { T = t; } }
        static bool Ready(Coroutine co) => co._waitFor switch
        {
            NextFrame => true,
            Until u => Time.time >= u.T - 1e-5f,
            Coroutine c => c._done,
            AsyncOperation op => op.isDone,
            _ => false,
        };
        internal static void StopAllCoroutines(MonoBehaviour mb) => _coroutines.RemoveAll(c => c._owner == mb);

        // ---------- invoke and timers ----------
        internal static void Invoke(MonoBehaviour mb, string m, float t, float repeat) => _invokes.Add((mb, m, Time.time + t, repeat));
        public static void RunOnMainThread(Action a) { lock (MainThread) MainThread.Add(a); }

        // ---------- the frame ----------
        /// <summary>True while network work is in flight or a coroutine waits on it.</summary>
        public static bool Busy => PendingIO > 0 || _coroutines.Any(c => c._waitFor is AsyncOperation op && !op.isDone) || MainThread.Count > 0;

        /// <summary>
        /// Unity's Time advances by real elapsed time, but each Frame here moves Time by the fixed
        /// FrameStep. At the default step of 1/30, a WaitForSeconds(1) therefore resumes about 30
        /// Frames after it was yielded, however long those Frames take.
        /// </summary>
        public static void Frame()
        {
            Time.Advance(FrameStep);
            List<Action> main;
            lock (MainThread) { main = MainThread.ToList(); MainThread.Clear(); }
            foreach (var a in main) Guard(a);

            // FixedUpdate runs exactly once per Frame here, before Start and Update, whatever
            // FrameStep is. Unity calls it on its own fixed timestep, so it may run zero or
            // several times in one frame.
            foreach (var mb in Behaviours()) if (mb.enabled && mb._awoken && !mb._destroyed && mb.gameObject.activeInHierarchy) CallIfAny(mb, "FixedUpdate");
            foreach (var mb in Behaviours())
                if (mb.enabled && !mb._started && mb._awoken && !mb._destroyed && mb.gameObject.activeInHierarchy) { mb._started = true; CallMessage(mb, "Start"); }
            foreach (var mb in Behaviours()) if (mb.enabled && mb._started && !mb._destroyed && mb.gameObject.activeInHierarchy) CallIfAny(mb, "Update");

            foreach (var i in _invokes.Where(i => i.time <= Time.time + 1e-5f).ToList())
            {
                _invokes.Remove(i);
                if (i.mb._destroyed) continue;
                if (i.repeat >= 0) _invokes.Add((i.mb, i.method, i.time + Math.Max(i.repeat, FrameStep), i.repeat));
                CallMessage(i.mb, i.method);
            }
            foreach (var t in _timers.Where(t => t.time <= Time.time + 1e-5f).ToList()) { _timers.Remove(t); Guard(t.action); }
            foreach (var w in _whenDone.Where(w => w.done()).ToList()) { _whenDone.Remove(w); Guard(w.action); }

            foreach (var co in _coroutines.ToList())
                if (_coroutines.Contains(co) && !(co._waitFor is EndOfFrame) && Ready(co) && OwnerRuns(co)) Step(co);

            foreach (var mb in Behaviours()) if (mb.enabled && mb._started && !mb._destroyed && mb.gameObject.activeInHierarchy) CallIfAny(mb, "LateUpdate");
            // OnGUI is called once per Frame here. Unity calls it once per GUI event, so it often
            // runs several times in one frame.
            foreach (var mb in Behaviours()) if (mb.enabled && mb._started && !mb._destroyed && mb.gameObject.activeInHierarchy) CallIfAny(mb, "OnGUI");

            foreach (var co in _coroutines.ToList()) if (co._waitFor is EndOfFrame && OwnerRuns(co)) Step(co);
            Flush();
            SceneManager.ProcessPending();
        }
        static bool OwnerRuns(Coroutine co) => co._owner == null || (!co._owner._destroyed && co._owner.gameObject.activeInHierarchy);
        static void CallIfAny(MonoBehaviour mb, string name) { if (FindMethod(mb.GetType(), name) != null) CallMessage(mb, name); }
        static void Guard(Action a) { try { a(); } catch (Exception e) { OnError(e); } }
        public static void Flush()
        {
            while (_destroyQueue.Count > 0)
            {
                var list = _destroyQueue.ToList(); _destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        /// <summary>Destroys the objects of the scenes being replaced (all but those kept by DontDestroyOnLoad).</summary>
        internal static void ClearScene(Scene scene)
        {
            foreach (var r in _roots.ToList())
                if (!r._keep && (scene == null || r._scene == scene)) DestroyNow(r);
            _coroutines.RemoveAll(c => c._owner != null && c._owner._destroyed);
        }

        /// <summary>Forgets everything (a test starting afresh).</summary>
        public static void Reset()
        {
            foreach (var r in _roots.ToList()) DestroyNow(r);
            _roots.Clear(); _coroutines.Clear(); _invokes.Clear(); _timers.Clear(); _whenDone.Clear(); _destroyQueue.Clear(); _pendingAwake.Clear();
            lock (MainThread) MainThread.Clear();
            _loading = 0; PendingIO = 0;
            SceneManager.Reset();
            AssetBundle.UnloadAllAssetBundles(true);
            Time.Reset();
        }
    }
}
