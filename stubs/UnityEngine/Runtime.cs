// Stand-in of the Unity engine's statics (Time, Application, PlayerPrefs, Debug, Screen, SystemInfo,
// Resources, LayerMask) and of its placeholders for scene and prefab content (shared/DESIGN.md).
// Settings (paths, screen size, layer names) come from the environment the Player sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string _pdp;
        /// <summary>From the setting UNITY_PERSISTENT_DATA_PATH, default the folder "persistent" of the working directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_pdp == null)
                {
                    _pdp = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? "persistent").Replace('\\', '/');
                    Directory.CreateDirectory(_pdp);
                }
                return _pdp;
            }
            // Unity's persistentDataPath is read-only; here it can be set, and setting it drops
            // the cached PlayerPrefs so they are read again from the new folder.
            set { _pdp = value; PlayerPrefs.Reload(); }
        }
        public static string productName = "Showroom";
        /// <summary>What the device reports (the Player's "offline" switches it).</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return _values;
            }
        }
        internal static void Reload() => _values = null;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string def) => Values.TryGetValue(key, out var v) ? v : def;
        /// <summary>
        /// Unity writes preferences to disk on Save or on quit; here each SetString rewrites the
        /// whole PlayerPrefs.json at once, and a null value is stored as an empty string.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public static class Debug
    {
        /// <summary>Where the app's log goes (standard error by default; the Player may silence it).</summary>
        public static TextWriter Out = Console.Error;
        public static void Log(object m) => Out.WriteLine(m);
        public static void LogError(object m) => Out.WriteLine("Error: " + m);
        public static void LogException(Exception e) => Out.WriteLine(e);
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view of the editor.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        static int Setting(string name, int def) => int.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : def;
        /// <summary>From the settings UNITY_SCREEN_WIDTH / UNITY_SCREEN_HEIGHT (default 1920x1080).</summary>
        public static int width = Setting("UNITY_SCREEN_WIDTH", 1920);
        public static int height = Setting("UNITY_SCREEN_HEIGHT", 1080);
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Both values are fixed in this stub whatever the host; Unity reports the real operating
        /// system and an identifier of the device.
        /// </summary>
        public static string operatingSystem => "Linux";
        public static string deviceUniqueIdentifier => "standin-device";
    }

    public struct LayerMask
    {
        /// <summary>Layer names (the Player's scene table may add more).</summary>
        public static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "RPC" };
        public int value;
        public static int NameToLayer(string n) => Names.IndexOf(n);
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        /// <summary>A prefab or an asset of the app's Resources folder: a blank placeholder named after the path.</summary>
        public static Object Load(string path) => Load(path, typeof(GameObject));
        /// <summary>
        /// Unity returns null when no resource matches the path; this stub never looks for one and
        /// returns a placeholder named after the last path segment (a GameObject for GameObject or
        /// Object, else a blank asset, or null if the type can't be made), cached by type and path
        /// until destroyed.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            var key = type.Name + ":" + path;
            if (_cache.TryGetValue(key, out var o) && o) return o;
            var name = path.Split('/').Last();
            if (type == typeof(GameObject) || type == typeof(Object)) o = Placeholders.Prefab(name);
            else o = Placeholders.Asset(type, name);
            return _cache[key] = o;
        }
        /// <summary>
        /// Unloads nothing in this stub; Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    /// <summary>Blank placeholders of scene and prefab content: filled references, added components, made children.</summary>
    public static class Placeholders
    {
        /// <summary>Names given to placeholder assets, by "Type.field" or by field name (the Player's short table).</summary>
        public static readonly Dictionary<string, string> AssetNames = new Dictionary<string, string>();
        /// <summary>Plain values of scene components, by "Type.field" (the Player's scene table).</summary>
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>Which placeholder objects of GameObject fields start hidden, by field name (the Player's table: tips, pop-ups).</summary>
        public static Func<string, bool> StartsHidden = _ => false;
        static Assembly _engine = typeof(GameObject).Assembly;
        [ThreadStatic] static int _depth;

        /// <summary>Components that a Resources prefab carries, by prefab name (the Player's table).</summary>
        public static readonly Dictionary<string, Type[]> PrefabComponents = new Dictionary<string, Type[]>();
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name, false) { isPlaceholder = true, _isAsset = true };
            if (PrefabComponents.TryGetValue(name, out var types)) foreach (var t in types) go.AddComponent(t);
            return go;
        }
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, false) { isPlaceholder = true, layer = parent.layer };
            go.transform._parent = parent.transform;
            parent.transform._children.Add(go.transform);
            return go;
        }
        public static Object Asset(Type type, string name)
        {
            Object o;
            if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
            else if (typeof(ScriptableObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            else return null;
            o.name = name;
            return o;
        }

        static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
        public static IEnumerable<FieldInfo> Fields(Type t, bool all = false)
        {
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (all || Serialized(f)) yield return f;
        }

        /// <summary>Fills the references that nothing set: the scene's own component of that app type, else a new placeholder child named after the field; assets are blank and named from the table.</summary>
        public static void Fill(Component c)
        {
            if (_depth > 3) return;
            bool engine = c.GetType().Assembly == _engine;
            _depth++;
            try
            {
                foreach (var f in Fields(c.GetType(), engine))
                {
                    var key = c.GetType().Name + "." + f.Name;
                    if (Values.TryGetValue(key, out var v)) { f.SetValue(c, v); continue; }
                    if (engine) continue;
                    var ft = f.FieldType;
                    if (f.GetValue(c) is Object cur && cur) continue;
                    if (ft == typeof(GameObject)) { var ch = Child(c.gameObject, f.Name); ch._activeSelf = !StartsHidden(f.Name); f.SetValue(c, ch); }
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        Component existing = null;
                        if (ft.Assembly != _engine && !(c.gameObject.transform.root.gameObject._isAsset))
                            existing = Engine.AllObjects().SelectMany(g => g._components).FirstOrDefault(x => x != c && !x._destroyed && ft.IsInstanceOfType(x));
                        if (existing == null && ft.Assembly != _engine && c.GetComponent(ft) is Component same && same != c) existing = same;
                        if (existing == null)
                        {
                            var child = Child(c.gameObject, f.Name);
                            existing = ft == typeof(Transform) ? child.transform : child.GetComponent(ft);
                        }
                        f.SetValue(c, existing);
                    }
                    else if (typeof(Object).IsAssignableFrom(ft) && !typeof(Component).IsAssignableFrom(ft))
                    {
                        var name = AssetNames.TryGetValue(key, out var n) ? n : AssetNames.TryGetValue(f.Name, out n) ? n : f.Name;
                        var a = Asset(ft, name);
                        if (a != null) f.SetValue(c, a);
                    }
                }
            }
            finally { _depth--; }
        }
    }

    /// <summary>Instantiate: clones a hierarchy, its components and their serialized field values; references into the original point into the clone.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject src)
        {
            var map = new Dictionary<Object, Object>();
            Engine.BeginLoad();
            GameObject copy;
            try
            {
                copy = Copy(src, null, map);
                Engine.Register(copy);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                    else if (pair.Key is Transform st) { var dt = (Transform)pair.Value; dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale; }
                foreach (var pair in map) if (pair.Value is Component dc && !(dc is Transform)) Engine.ComponentAdded(dc);
            }
            finally { Engine.EndLoad(); }
            copy.name = src.name + "(Clone)";
            return copy;
        }
        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { isPlaceholder = src.isPlaceholder, layer = src.layer, tag = src.tag, _activeSelf = src._activeSelf };
            map[src] = go;
            if (src.transform is RectTransform rt) { var nrt = new RectTransform { sizeDelta = rt.sizeDelta, pivot = rt.pivot, anchorMin = rt.anchorMin, anchorMax = rt.anchorMax }; nrt._gameObject = go; go._components[0] = nrt; }
            map[src.transform] = go.transform;
            if (parent != null) { go.transform._parent = parent; parent._children.Add(go.transform); }
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AddRaw(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
            }
            foreach (var ch in src.transform._children) Copy(ch.gameObject, go.transform, map);
            return go;
        }
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // engine and plug-in components keep their whole state; the app's keep their serialized fields
            foreach (var f in Placeholders.Fields(src.GetType(), src.GetType().Assembly == typeof(GameObject).Assembly)) f.SetValue(dst, Remap(f.GetValue(src), map));
        }
        internal static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return v;
                // A UnityEvent field gets a new empty event, so the clone loses the persistent
                // listeners that Unity's Instantiate copies.
                case Events.UnityEventBase: return Activator.CreateInstance(v.GetType());
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                // Other values are kept as they are, so an instance of a serializable class is
                // shared by original and clone, where Unity's Instantiate gives the clone its own
                // copy.
                default: return v;
            }
        }
    }

    public class ScriptableObject : Object
    {
    }
}
