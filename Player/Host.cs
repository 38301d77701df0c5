// The Player's command loop: it does the host's part of the engine (loads a scene, runs frames, takes
// the user's taps as lines of text and prints the screen as text). Tests drive the same class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace ShowroomPlayer
{
    public class Host
    {
        /// <summary>
        /// Call looks up component types by name in this assembly.
        /// </summary>
        static readonly Assembly App = typeof(GameMain).Assembly;
        /// <summary>Exceptions the app threw while the host ran it.</summary>
        public readonly List<Exception> Errors = new List<Exception>();

        /// <summary>
        /// Each new Host resets the engine, so any objects or state left by an earlier host are
        /// gone. App exceptions are collected in Errors and also echoed to standard error.
        /// </summary>
        public Host()
        {
            Engine.Reset();
            Engine.OnError = e => { Errors.Add(e); Console.Error.WriteLine(e); };
            Engine.SceneBuilder = SceneTable.Build;
            Engine.SceneLoaded = SceneTable.AfterLoad;
            SceneManager.BuildScenes.Clear();
            SceneManager.BuildScenes.AddRange(SceneTable.Names);
        }

        /// <summary>Runs one command line and returns what it prints.</summary>
        public string Run(string line)
        {
            // The line splits into a command word and everything after it. A blank line prints
            // nothing.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                // For "pref KEY VALUE", the value may contain spaces; when it is missing, the key
                // is set to an empty string.
                case "pref": { var kv = rest.Split(' ', 2); PlayerPrefs.SetString(kv[0], kv.Length > 1 ? kv[1] : ""); return ""; }
                case "load": Load(rest); return "";
                // "wait" alone waits for network work to finish. "wait 0.5" runs half a simulated
                // second, always parsed with a dot as the decimal separator.
                case "wait": if (rest == "") Wait(); else Frames(float.Parse(rest, CultureInfo.InvariantCulture)); return "";
                case "call": return Call(rest);
                case "tap": Tap(Find(rest)); Frames(0.1f); return "";
                // For "type PATH TEXT", the text is everything after the first space, spaces
                // included. Without a space, the field is set to empty text.
                case "type": { var i = rest.IndexOf(' '); Type(Find(i < 0 ? rest : rest[..i]), i < 0 ? "" : rest[(i + 1)..]); Frames(0.1f); return ""; }
                // "point" with no path clears the pointed object, so later EasyTouch gestures
                // carry no picked object.
                case "point": Physics.PointedObject = rest == "" ? null : Find(rest); return "";
                case "drag": { var a = rest.Split(' '); Gestures.Drag(this, Find(a[0]), F(a[1]), F(a[2])); return ""; }
                case "swipe": { var a = rest.Split(' '); if (a.Length > 2 && a[2] == "2") Gestures.Swipe2(this, F(a[0]), F(a[1])); else Gestures.Swipe(this, F(a[0]), F(a[1])); return ""; }   // "swipe DX DY 2": two fingers
                case "pinch": Gestures.Pinch(this, F(rest)); return "";
                // The hold lasts 1 simulated second when no duration is given.
                case "hold": { var a = rest.Split(' '); Gestures.Hold(this, Find(a[0]), a.Length > 1 ? F(a[1]) : 1f); return ""; }
                // The key is named as a KeyCode member, such as "Escape". It is held for exactly
                // one frame.
                case "key": Input.KeysDown.Add(Enum.Parse<KeyCode>(rest)); Frames(0); Input.KeysDown.Clear(); return "";
                case "gui": GUI.PressedButton = rest; Frames(0); return "";
                // Only "on" forces offline; any other word turns it off.
                case "offline": GameMain.GetInstance().ForceOffline = rest == "on"; return "";
                case "show": return Show(rest);
                // Program's loop stops on "quit" before calling Run, so this case covers direct
                // calls from tests.
                case "quit": return "";
                default: return "unknown command: " + parts[0] + "\n";
            }
        }
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            SceneManager.ProcessPending();
            Wait();
        }

        /// <summary>Runs frames for the given simulated seconds (at least one frame).</summary>
        public void Frames(float seconds)
        {
            // The do-while runs at least one frame even for 0 seconds. It then keeps stepping
            // until the engine's simulated time passes the end.
            var end = Time.time + seconds;
            do Step(); while (Time.time < end);
        }
        /// <summary>Runs frames until network work is done, then one more simulated second.</summary>
        public void Wait()
        {
            // Work is considered done after five idle frames in a row, and any busy frame resets
            // the count. The 60-second real-time deadline bounds the loop even if the engine stays
            // busy.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            int idle = 0;
            while (idle < 5 && DateTime.UtcNow < deadline) { Step(); idle = Engine.Busy ? 0 : idle + 1; }
            Frames(1f);
        }
        void Step()
        {
            // While the engine reports busy work, each frame first sleeps 2 ms of real time rather
            // than looping without pause.
            if (Engine.Busy) Thread.Sleep(2);
            Engine.Frame();
        }

        // ---------- finding objects ----------
        /// <summary>An object by path: "Root/Child/..." from a root, else from any object named like the first part.</summary>
        public GameObject Find(string path)
        {
            // An exact whole-name match is tried first. Active objects sort before inactive ones,
            // so a visible object wins over a hidden one with the same name.
            var whole = Engine.AllObjects().Where(g => g.name == path).OrderByDescending(g => g.activeInHierarchy).FirstOrDefault();
            if (whole != null) return whole;   // objects named by a file path (the clear-cache rows)
            var parts = path.Split('/');
            // Each object named like the first part is tried as a start, active ones first. The
            // first start under which the whole path resolves is returned.
            var starts = Engine.AllObjects().Where(g => g.name == parts[0]).OrderByDescending(g => g.activeInHierarchy).ToList();
            foreach (var s in starts)
            {
                var t = s.transform;
                foreach (var p in parts.Skip(1))
                {
                    // "NAME#N": the N-th (from 0) of the children so named, e.g. the second page button "BtnPage(Clone)#1"
                    var hash = p.LastIndexOf('#');
                    // A "#" at position 0 is kept as part of the name, as is a suffix that is not
                    // a number. For example, "BtnPage(Clone)#1" selects the name "BtnPage(Clone)"
                    // at index 1, and a plain name selects index 0.
                    var nth = hash > 0 && int.TryParse(p[(hash + 1)..], out var n) ? n : -1;
                    var name = nth >= 0 ? p[..hash] : p;
                    // Active children sort first, so "#N" counts active children before inactive
                    // ones. Once a part fails, t stays null for the rest of the path.
                    t = t?.Cast<Transform>().Where(c => c.name == name).OrderByDescending(c => c.gameObject.activeInHierarchy).ElementAtOrDefault(Math.Max(nth, 0));
                }
                if (t != null) return t.gameObject;
            }
            throw new ArgumentException("no object at " + path);
        }
        public T Component<T>() => (T)(object)ComponentOf(typeof(T));
        /// <summary>
        /// Returns the first component in the scene assignable to the type, which includes
        /// subclasses, and throws when there is none.
        /// </summary>
        Component ComponentOf(Type t) => Engine.AllObjects().SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(c => t.IsInstanceOfType(c))
            ?? throw new ArgumentException("no " + t.Name + " in the scene");

        // ---------- commands ----------
        string Call(string rest)
        {
            // The syntax is "[PATH:]Type.Method [ARG]", where ARG is everything after the first
            // space and is null when absent.
            var i = rest.IndexOf(' ');
            var target = i < 0 ? rest : rest[..i];
            var arg = i < 0 ? null : rest[(i + 1)..];
            GameObject on = null;   // "PATH:Component.Method" calls the component on that object
            var colon = target.LastIndexOf(':');
            if (colon > 0) { on = Find(target[..colon]); target = target[(colon + 1)..]; }
            var dot = target.LastIndexOf('.');
            // The type name is the part before the last dot, resolved in the app assembly.
            var type = App.GetType(target[..dot]) ?? throw new ArgumentException("no component " + target[..dot]);
            // With a path, the component comes from that object only; otherwise it is the first
            // such component in the scene.
            var comp = on != null ? on.GetComponent(type) : ComponentOf(type);
            // Among overloads of that name, the one whose parameter count is nearest to the
            // argument count (0 or 1) wins. First throws when no method has the name.
            var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.Name == target[(dot + 1)..]).OrderBy(x => Math.Abs(x.GetParameters().Length - (arg == null ? 0 : 1))).First();
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { Arg(arg, ps[0].ParameterType) };
            object r;
            try { r = m.Invoke(m.IsStatic ? null : comp, args); }
            catch (TargetInvocationException e) { Errors.Add(e.InnerException); return "error: " + e.InnerException.Message + "\n"; }
            // A method that returns IEnumerator is run as a coroutine on the component. The
            // following 0.1 seconds of frames let it start.
            if (r is IEnumerator e2) ((MonoBehaviour)comp).StartCoroutine(e2);
            Frames(0.1f);
            return "";
        }
        /// <summary>
        /// Values are converted by the parameter type: string, int, float and bool are parsed. Any
        /// other type treats the text as an object path and passes the object, its transform, or
        /// its component of that type.
        /// </summary>
        object Arg(string a, Type t)
        {
            if (t == typeof(string)) return a;
            if (t == typeof(int)) return int.Parse(a);
            if (t == typeof(float)) return F(a);
            if (t == typeof(bool)) return bool.Parse(a);
            var go = Find(a);
            if (t == typeof(GameObject)) return go;
            if (t == typeof(Transform)) return go.transform;
            return go.GetComponent(t);
        }

        /// <summary>A click: uGUI handlers by interface, NGUI handlers by message.</summary>
        public void Tap(GameObject go)
        {
            // The uGUI handlers always receive down, up, click. The NGUI messages are sent only
            // when UICamera accepts input for the object.
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
            if (!UICamera.AcceptsInput(go)) return;
            go.SendMessage("OnPress", true);
            go.SendMessage("OnPress", false);
            go.SendMessage("OnClick");
        }

        /// <summary>
        /// An NGUI input takes the value and is submitted. A popup list only has its value set. A
        /// uGUI InputField gets its text and its end-edit event. Any other object throws.
        /// </summary>
        void Type(GameObject go, string text)
        {
            var ngui = go.GetComponents<UIInput>().FirstOrDefault();
            if (ngui != null) { ngui.value = text; ngui.Submit(); return; }
            var popup = go.GetComponents<UIPopupList>().FirstOrDefault();   // a popup list: the item chosen
            if (popup != null) { popup.value = text; return; }
            var ugui = go.GetComponents<UnityEngine.UI.InputField>().FirstOrDefault() ?? throw new ArgumentException(go.name + " is no input field");
            ugui.text = text;
            ugui.onEndEdit?.Invoke(text);
        }

        // ---------- the screen as text ----------
        public string Show(string path)
        {
            var sb = new StringBuilder();
            // An empty path prints every root; otherwise only the subtree at that path is printed.
            var roots = path == "" ? Engine.Roots().ToList() : new List<GameObject> { Find(path) };
            foreach (var r in roots) Print(r, 0, sb);
            return sb.ToString();
        }
        static void Print(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object is skipped together with all its children.
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (var c in go.GetComponents<Component>()) Describe(c, sb);
            sb.Append('\n');
            foreach (Transform ch in go.transform) Print(ch.gameObject, depth + 1, sb);
        }
        /// <summary>
        /// Each component adds at most one tag, from the first case it matches, and unlisted
        /// components add nothing. For example, a label reading Hi prints as Title [label "Hi"].
        /// Images are listed only when a texture or sprite is set.
        /// </summary>
        static void Describe(Component c, StringBuilder sb)
        {
            switch (c)
            {
                case UILabel l: sb.Append(" [label \"").Append(l.text).Append("\"]"); break;
                case UnityEngine.UI.Text t: sb.Append(" [text \"").Append(t.text).Append("\"]"); break;
                case UIInput i: sb.Append(" [input \"").Append(i.value).Append("\"]"); break;
                case UnityEngine.UI.InputField f: sb.Append(" [input \"").Append(f.text).Append("\"]"); break;
                case UIToggle tg: sb.Append(tg.value ? " [on]" : " [off]"); break;
                case UnityEngine.UI.Toggle tg: sb.Append(tg.isOn ? " [on]" : " [off]"); break;
                case UITexture tx when tx.mainTexture != null: sb.Append(" [image ").Append(tx.mainTexture.width).Append('x').Append(tx.mainTexture.height).Append(']'); break;
                case UnityEngine.UI.RawImage ri when ri.texture != null: sb.Append(" [image ").Append(ri.texture.width).Append('x').Append(ri.texture.height).Append(']'); break;
                case UnityEngine.UI.Image im when im.sprite != null: sb.Append(" [image ").Append(im.sprite.name).Append(']'); break;
                case Renderer r: sb.Append(" [materials ").Append(string.Join(", ", r.sharedMaterials.Select(m => m ? m.name : "None"))).Append(']'); break;   // as set, without making instances
            }
        }
    }
}
