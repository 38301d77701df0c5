// Stand-in of the Unity engine's scene management and AssetBundles, written from the app's calls.
// A scene of the app is built by the Player's scene table (Engine.SceneBuilder); a scene or asset of
// a bundle comes from the bundle file's stand-in format (JSON, shared/DESIGN.md):
//   {"assets": {name: asset}, "scenes": {name: [node, ...]}}
//   node  = {"name", "layer", "active", "tag", "position", "rotation", "scale", "components": {"Type": {"field": value}}, "children": [node]}
//   asset = node | {"type": "Material", "name", "shader", "color", "mainTexture", "mainTextureScale", "mainTextureOffset"} | {"type": "Texture2D", "name", "width", "height"}
// A string "#path" in a field refers to another node of the same tree ("#" its root), converted by the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public class Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; } = -1;
        public bool isLoaded { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.Roots().Where(r => r._scene == this).ToArray();
    }

    public static class SceneManager
    {
        internal static Scene _active;
        static readonly List<Scene> _scenes = new List<Scene>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> _pending = new();
        /// <summary>Scene names by build index (the Player's table).</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;
        /// <summary>
        /// An unknown name gives a new, unloaded Scene carrying that name; Unity returns an invalid
        /// Scene.
        /// </summary>
        public static Scene GetSceneByName(string name) => _scenes.LastOrDefault(s => s.name == name) ?? new Scene { name = name };

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => LoadSceneAsync(name, mode);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            bool done = false;
            var op = new AsyncOperation { _isDone = () => done };
            _pending.Add((name, mode, op));
            _doneFlags[op] = () => done = true;
            return op;
        }
        static readonly Dictionary<AsyncOperation, Action> _doneFlags = new();

        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(string name, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(name), options);
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            if (scene == null || !scene.isLoaded) return null;
            // The scene's objects are cleared at once here, before the operation is returned;
            // Unity unloads over later frames.
            Engine.ClearScene(scene);
            scene.isLoaded = false;
            _scenes.Remove(scene);
            return new AsyncOperation();
        }

        /// <summary>Loads the scenes asked for since the last frame (the engine loads them at the end of a frame).</summary>
        public static void ProcessPending()
        {
            while (_pending.Count > 0)
            {
                var (name, mode, op) = _pending[0];
                _pending.RemoveAt(0);
                Load(name, mode);
                _doneFlags[op](); _doneFlags.Remove(op);
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Engine.ClearScene(null);
                foreach (var s in _scenes) s.isLoaded = false;
                _scenes.Clear();
            }
            var scene = new Scene { name = name, isLoaded = true, buildIndex = BuildScenes.IndexOf(name) };
            _scenes.Add(scene);
            var previous = _active;
            _active = scene;
            Engine.BeginLoad();
            try
            {
                var nodes = AssetBundle.FindScene(name);
                if (nodes != null) BundleReader.Build(nodes, null);
                else if (Engine.SceneBuilder == null || !Engine.SceneBuilder(name)) Debug.LogError("Scene '" + name + "' couldn't be loaded");
                foreach (var go in Engine.AllObjects().Where(g => g._scene == scene || g.transform.root.gameObject._scene == scene).ToList())
                    foreach (var c in go._components.ToList()) Placeholders.Fill(c);
                Engine.SceneLoaded?.Invoke(name);
            }
            finally
            {
                if (mode == LoadSceneMode.Additive && previous != null) _active = previous;
                Engine.EndLoad();
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void Reset() { _scenes.Clear(); _pending.Clear(); _doneFlags.Clear(); _active = null; }
    }
}

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
        public Object[] allAssets;
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        JsonElement _assets, _scenes;
        readonly Dictionary<string, Object> _made = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] data) => Read(data, "memory");
        static AssetBundle Read(byte[] data, string name)
        {
            try
            {
                var root = JsonDocument.Parse(data).RootElement;
                var b = new AssetBundle { name = name };
                root.TryGetProperty("assets", out b._assets);
                root.TryGetProperty("scenes", out b._scenes);
                _loaded.Add(b);
                return b;
            }
            catch (Exception e) { Debug.LogError("Failed to read data for the AssetBundle '" + name + "': " + e.Message); return null; }
        }
        internal static JsonElement[] FindScene(string name)
        {
            foreach (var b in _loaded.Where(b => !b._destroyed))
                if (b._scenes.ValueKind == JsonValueKind.Object && b._scenes.TryGetProperty(name, out var s)) return s.EnumerateArray().ToArray();
            return null;
        }

        public string[] GetAllAssetNames() => _assets.ValueKind == JsonValueKind.Object ? _assets.EnumerateObject().Select(p => p.Name).ToArray() : new string[0];
        /// <summary>
        /// Paths are built as Assets/Scenes/&lt;name&gt;.unity from the scene names alone; Unity
        /// returns the paths the scenes had when the bundle was built.
        /// </summary>
        public string[] GetAllScenePaths() => _scenes.ValueKind == JsonValueKind.Object ? _scenes.EnumerateObject().Select(p => "Assets/Scenes/" + p.Name + ".unity").ToArray() : new string[0];

        public Object LoadAsset(string name, Type type)
        {
            if (_assets.ValueKind != JsonValueKind.Object) return null;
            var key = GetAllAssetNames().FirstOrDefault(n => n == name) ?? GetAllAssetNames().FirstOrDefault(n => Path.GetFileNameWithoutExtension(n).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (key == null) return null;
            if (!_made.TryGetValue(key, out var o)) _made[key] = o = BundleReader.Asset(_assets.GetProperty(key), key);
            return type.IsInstanceOfType(o) ? o : null;
        }
        public Object[] LoadAllAssets(Type type) => GetAllAssetNames().Select(n => LoadAsset(n, type)).Where(o => o != null).ToArray();
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        /// <summary>
        /// Loads at once; the request already holds its asset when returned, unlike Unity, where it
        /// arrives when the request completes.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var a = LoadAsset(name, type); return new AssetBundleRequest { asset = a, allAssets = a != null ? new[] { a } : new Object[0] }; }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { var all = LoadAllAssets(type); return new AssetBundleRequest { allAssets = all, asset = all.FirstOrDefault() }; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in _made.Values) if (o) Engine.DestroyNow(o);
            _made.Clear();
            _loaded.Remove(this);
            _destroyed = true;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in _loaded.ToList()) b.Unload(unloadAllObjects); }
    }

    /// <summary>Builds objects and assets from the bundle stand-in format.</summary>
    public static class BundleReader
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out var t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
                if (t != null) break;
            }
            return _types[name] = t;
        }

        public static Object Asset(JsonElement e, string key)
        {
            if (e.TryGetProperty("type", out var type) && type.GetString() != "GameObject") return Plain(e, key);
            var go = Build(new[] { e }, null, asset: true)[0];
            return go;
        }
        static Object Plain(JsonElement e, string key)
        {
            var type = e.GetProperty("type").GetString();
            var name = e.TryGetProperty("name", out var n) ? n.GetString() : Path.GetFileNameWithoutExtension(key);
            if (type == "Texture2D")
            {
                var t = new Texture2D(e.TryGetProperty("width", out var w) ? w.GetInt32() : 4, e.TryGetProperty("height", out var h) ? h.GetInt32() : 4) { name = name };
                return t;
            }
            var m = new Material(Shader.Find(e.TryGetProperty("shader", out var s) ? s.GetString() : "Standard")) { name = name };
            if (e.TryGetProperty("color", out var c)) m.color = (Color)Convert(c, typeof(Color), null);
            if (e.TryGetProperty("mainTexture", out var tex)) m.mainTexture = (Texture)Plain(tex, name);
            if (e.TryGetProperty("mainTextureScale", out var sc)) m.mainTextureScale = (Vector2)Convert(sc, typeof(Vector2), null);
            if (e.TryGetProperty("mainTextureOffset", out var of)) m.mainTextureOffset = (Vector2)Convert(of, typeof(Vector2), null);
            return m;
        }

        /// <summary>Builds node trees as root objects of the active scene (or as assets); returns the roots.</summary>
        public static GameObject[] Build(JsonElement[] nodes, Transform parent, bool asset = false)
        {
            var roots = new List<GameObject>();
            var fields = new List<(Component c, JsonElement values, GameObject root)>();
            foreach (var n in nodes)
            {
                var root = Make(n, parent, fields, null, asset);
                roots.Add(root);
            }
            foreach (var (c, values, root) in fields)
                foreach (var p in values.EnumerateObject()) Set(c, p.Name, p.Value, root);
            foreach (var (c, _, _) in fields) Engine.ComponentAdded(c);
            return roots.ToArray();
        }
        static GameObject Make(JsonElement n, Transform parent, List<(Component, JsonElement, GameObject)> fields, GameObject root, bool asset)
        {
            var go = new GameObject(n.TryGetProperty("name", out var nm) ? nm.GetString() : "GameObject", false);
            root ??= go;
            if (parent != null) { go.transform._parent = parent; parent._children.Add(go.transform); }
            else if (asset) go._isAsset = true;
            else Engine.Register(go);
            if (n.TryGetProperty("layer", out var l)) go.layer = l.ValueKind == JsonValueKind.Number ? l.GetInt32() : LayerMask.NameToLayer(l.GetString());
            if (n.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (n.TryGetProperty("active", out var ac)) go._activeSelf = ac.GetBoolean();
            if (n.TryGetProperty("position", out var ps)) go.transform.localPosition = (Vector3)Convert(ps, typeof(Vector3), null);
            if (n.TryGetProperty("rotation", out var rt)) go.transform.localEulerAngles = (Vector3)Convert(rt, typeof(Vector3), null);
            if (n.TryGetProperty("scale", out var sc)) go.transform.localScale = (Vector3)Convert(sc, typeof(Vector3), null);
            if (n.TryGetProperty("components", out var comps))
                foreach (var p in comps.EnumerateObject())
                {
                    var t = FindType(p.Name);
                    if (t == null) { Debug.LogError("The referenced script (" + p.Name + ") on this Behaviour is missing!"); continue; }
                    var c = t == typeof(Transform) ? go.transform : (Component)Activator.CreateInstance(t, true);
                    if (!(c is Transform)) go.AddRaw(c);
                    fields.Add((c, p.Value, root));
                }
            if (n.TryGetProperty("children", out var ch))
                foreach (var cn in ch.EnumerateArray()) Make(cn, go.transform, fields, root, asset);
            return go;
        }
        static void Set(Component c, string name, JsonElement v, GameObject root)
        {
            if (c is Renderer r && (name == "materials" || name == "sharedMaterials")) { r.sharedMaterials = (Material[])Convert(v, typeof(Material[]), root); return; }
            var t = c.GetType();
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(c, Convert(v, f.FieldType, root)); return; }
            var pr = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pr != null && pr.CanWrite) pr.SetValue(c, Convert(v, pr.PropertyType, root));
        }
        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
            if (t == typeof(float)) return v.GetSingle();
            if (t == typeof(int)) return v.GetInt32();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t == typeof(double)) return v.GetDouble();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color))
            {
                var a = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                float At(int i, float d) => i < a.Length ? a[i] : d;
                if (t == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
                if (t == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
                return new Color(At(0, 1), At(1, 1), At(2, 1), At(3, 1));
            }
            if (v.ValueKind == JsonValueKind.String && v.GetString().StartsWith("#") && root != null)
            {
                var path = v.GetString().Substring(1);
                var go = path.Length == 0 ? root : root.transform.Find(path)?.gameObject;
                if (go == null) return null;
                if (t == typeof(GameObject)) return go;
                if (t == typeof(Transform)) return go.transform;
                return go.GetComponent(t);
            }
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.Object) return Plain(v, "");
            if (t.IsArray)
            {
                var items = v.EnumerateArray().Select(x => Convert(x, t.GetElementType(), root)).ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
                return list;
            }
            return JsonSerializer.Deserialize(v.GetRawText(), t);
        }
    }
}
