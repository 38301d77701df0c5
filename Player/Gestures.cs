// The Player's gestures: what a finger does on the screen, fed to the engine stand-in's Input touches,
// to EasyTouch's events, and to the uGUI / NGUI drag handlers, a frame at a time.
using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ShowroomPlayer
{
    /// <summary>
    /// Drives simulated finger gestures. Each gesture sets Input.touches, raises the matching
    /// EasyTouch events, or calls the uGUI handlers and NGUI messages, and runs one host frame per
    /// movement step. Every gesture ends with Release, so no finger stays down into the next
    /// command.
    /// </summary>
    static class Gestures
    {
        /// <summary>
        /// Each movement is split into this many equal steps, one frame each. For example,
        /// Swipe(host, 100, 0) moves the finger by (20, 0) per frame and ends it at the centre plus
        /// (100, 0).
        /// </summary>
        const int Steps = 5;
        static Vector2 Centre => new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>
        /// Sets all touches at once and copies the first finger into the mouse position. Button 0
        /// is marked as down whenever any finger is down, and it stays marked until Release clears
        /// it. Frames(0) still runs exactly one frame, because Frames loops at least once.
        /// </summary>
        static void Touches(Host host, params Touch[] t)
        {
            Input.touches = t;
            Input.mousePosition = t.Length > 0 ? (Vector3)t[0].position : Vector3.zero;
            if (t.Length > 0) Input.MouseButtons.Add(0);
            host.Frames(0);
        }
        /// <summary>
        /// Lifts every finger and clears the mouse buttons. It then runs a tenth of a simulated
        /// second so the app sees frames with nothing pressed.
        /// </summary>
        static void Release(Host host)
        {
            Input.touches = new Touch[0];
            Input.MouseButtons.Clear();
            host.Frames(0.1f);
        }
        /// <summary>
        /// Every touch reports a tapCount of 1, whatever the gesture.
        /// </summary>
        static Touch T(int id, Vector2 p, Vector2 d, TouchPhase ph) => new Touch { fingerId = id, position = p, deltaPosition = d, phase = ph, tapCount = 1 };
        /// <summary>
        /// The picked object comes from Physics.PointedObject, which the host's "point" command
        /// sets; it is null when nothing is pointed at.
        /// </summary>
        static Gesture G(Vector2 p, int fingers = 1) => new Gesture { position = p, touchCount = fingers, pickedObject = Physics.PointedObject };

        /// <summary>One finger from the centre by (dx, dy) pixels.</summary>
        public static void Swipe(Host host, float dx, float dy)
        {
            var p = Centre; var step = new Vector2(dx, dy) / Steps;
            Input.touches = new[] { T(0, p, Vector2.zero, TouchPhase.Began) };   // the finger is down when TouchStart is raised (RPCControl reads it)
            EasyTouch.Raise("TouchStart", G(p));
            Touches(host, T(0, p, Vector2.zero, TouchPhase.Began));
            for (int i = 1; i <= Steps; i++)
            {
                p += step;
                EasyTouch.Raise("TouchDown", G(p));
                // swipeVector is the total since the start, while the touch's deltaPosition is one
                // step. With dx = 100, the swipeVector runs 20, 40, 60, 80, 100.
                EasyTouch.Raise("Swipe", new Gesture { position = p, swipeVector = step * i, touchCount = 1, pickedObject = Physics.PointedObject });
                Touches(host, T(0, p, step, TouchPhase.Moved));
            }
            Touches(host, T(0, p, Vector2.zero, TouchPhase.Ended));
            EasyTouch.Raise("TouchUp", G(p));
            Release(host);
        }

        /// <summary>Two fingers side by side from the centre by (dx, dy) pixels (a two-finger swipe: the pan).</summary>
        public static void Swipe2(Host host, float dx, float dy)
        {
            // Each finger sits 100 px to one side of the moving centre, so the two fingers stay
            // 200 px apart and move together.
            var p = Centre; var step = new Vector2(dx, dy) / Steps; var gap = new Vector2(100, 0);
            EasyTouch.Raise("TouchStart2Fingers", G(p, 2));
            EasyTouch.Raise("SwipeStart2Fingers", G(p, 2));
            Touches(host, T(0, p - gap, Vector2.zero, TouchPhase.Began), T(1, p + gap, Vector2.zero, TouchPhase.Began));
            for (int i = 1; i <= Steps; i++)
            {
                p += step;
                // Unlike Swipe, these gestures carry no picked object.
                EasyTouch.Raise("Swipe2Fingers", new Gesture { position = p, swipeVector = step * i, touchCount = 2 });
                Touches(host, T(0, p - gap, step, TouchPhase.Moved), T(1, p + gap, step, TouchPhase.Moved));
            }
            Touches(host, T(0, p - gap, Vector2.zero, TouchPhase.Ended), T(1, p + gap, Vector2.zero, TouchPhase.Ended));
            Release(host);
        }

        /// <summary>Two fingers moving apart (d &gt; 0) or together by d pixels.</summary>
        public static void Pinch(Host host, float d)
        {
            // The fingers start 200 px apart, and the gap changes by d / Steps each frame. For d =
            // -100, the gap runs 180, 160, 140, 120, 100, and every PinchIn carries a deltaPinch
            // of 20.
            var c = Centre; float gap = 200, step = d / Steps;
            EasyTouch.Raise("TouchStart2Fingers", G(c, 2));
            Touches(host, T(0, c - new Vector2(gap / 2, 0), Vector2.zero, TouchPhase.Stationary), T(1, c + new Vector2(gap / 2, 0), Vector2.zero, TouchPhase.Began));
            for (int i = 0; i < Steps; i++)
            {
                gap += step;
                EasyTouch.Raise(d > 0 ? "PinchOut" : "PinchIn", new Gesture { position = c, deltaPinch = System.Math.Abs(step), touchCount = 2 });
                // Each finger moves half the step outward or inward, so the pair stays centred on
                // c.
                Touches(host, T(0, c - new Vector2(gap / 2, 0), new Vector2(-step / 2, 0), TouchPhase.Moved), T(1, c + new Vector2(gap / 2, 0), new Vector2(step / 2, 0), TouchPhase.Moved));
            }
            Touches(host, T(0, c - new Vector2(gap / 2, 0), Vector2.zero, TouchPhase.Stationary), T(1, c + new Vector2(gap / 2, 0), Vector2.zero, TouchPhase.Ended));
            Release(host);
        }

        /// <summary>Press an object and drag it by (dx, dy) pixels: uGUI drag handlers, NGUI drag messages and the touch.</summary>
        public static void Drag(Host host, GameObject go, float dx, float dy)
        {
            // The order of steps is press, touch begin, drag start, five drag steps, drag end,
            // release, touch end. uGUI handlers and NGUI messages are interleaved so that both UI
            // systems see the same sequence.
            var p = Centre; var step = new Vector2(dx, dy) / Steps;
            var data = new PointerEventData(EventSystem.current) { position = p, pressPosition = p, pointerPress = go, pointerDrag = go };
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            go.SendMessage("OnPress", true);
            Touches(host, T(0, p, Vector2.zero, TouchPhase.Began));
            ExecuteEvents.Execute(go, data, ExecuteEvents.beginDragHandler);
            go.SendMessage("OnDragStart");
            for (int i = 0; i < Steps; i++)
            {
                // The shared PointerEventData is updated before each handler runs, so drag
                // handlers read the new position and a per-step delta.
                p += step; data.position = p; data.delta = step;
                ExecuteEvents.Execute(go, data, ExecuteEvents.dragHandler);
                go.SendMessage("OnDrag", step);
                Touches(host, T(0, p, step, TouchPhase.Moved));
            }
            ExecuteEvents.Execute(go, data, ExecuteEvents.endDragHandler);
            go.SendMessage("OnDragEnd");
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            go.SendMessage("OnPress", false);
            Touches(host, T(0, p, Vector2.zero, TouchPhase.Ended));
            Release(host);
        }

        /// <summary>Hold a finger on an object for some seconds (a long press), then lift it.</summary>
        public static void Hold(Host host, GameObject go, float seconds)
        {
            // The finger is held with a Began touch for the whole simulated hold. LongTap is
            // raised only after those frames have run, just before the finger lifts.
            var data = new PointerEventData(EventSystem.current) { position = Centre, pointerPress = go };
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            EasyTouch.Raise("TouchStart", G(Centre));
            Touches(host, T(0, Centre, Vector2.zero, TouchPhase.Began));
            host.Frames(seconds);
            EasyTouch.Raise("LongTap", G(Centre));
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            Touches(host, T(0, Centre, Vector2.zero, TouchPhase.Ended));
            Release(host);
        }
    }
}
