// Stand-in of the Unity engine's input and physics queries, written from the app's calls. There is
// no device and no physics engine: the Player feeds touches, keys and GUI presses, and says which
// object is under the finger; a raycast answers with that object when its layer is in the mask.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, S = 115, UpArrow = 273, DownArrow = 274, Mouse0 = 323 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public int tapCount;
        public TouchPhase phase;
    }

    public static class Input
    {
        /// <summary>The touches of this frame (set by the Player).</summary>
        public static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int i) => touches[i];
        public static Vector3 mousePosition;
        public static readonly HashSet<int> MouseButtons = new HashSet<int>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static bool GetMouseButton(int b) => MouseButtons.Contains(b);
        public static bool GetKeyDown(KeyCode k) => KeysDown.Contains(k);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The object under the finger (set by the Player's "point").</summary>
        public static GameObject PointedObject;
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, -1);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var go = PointedObject;
            if (!go || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) return false;
            var col = go.GetComponents<Collider>().FirstOrDefault(c => c.enabled);
            if (col == null) return false;
            var p = go.transform.position;
            float d = Vector3.Distance(ray.origin, p);
            hit = new RaycastHit { collider = col, point = p, normal = -ray.direction, distance = d };
            return true;
        }
    }

    public static class GUI
    {
        /// <summary>The label of the immediate-mode button the Player presses this frame.</summary>
        public static string PressedButton;
        public static bool Button(Rect r, string text)
        {
            if (PressedButton != text) return false;
            PressedButton = null;
            return true;
        }
    }
}
