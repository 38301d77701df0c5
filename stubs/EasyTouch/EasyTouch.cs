// Stand-in of the EasyTouch plug-in (namespace HedgehogTeam.EasyTouch), written from the app's calls
// (TouchControl, RPCControl, MaterialControl); not a copy of the plug-in. There is no touch screen here:
// the Player builds a Gesture for what the user did and raises the event with EasyTouch.Raise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    /// <summary>What a touch event tells its handlers (only the fields the app reads).</summary>
    public class Gesture
    {
        /// <summary>Screen position of the finger (for two fingers, their middle).</summary>
        public Vector2 position;
        /// <summary>Finger movement of a swipe since the swipe started.</summary>
        public Vector2 swipeVector;
        /// <summary>Change of the distance between two fingers in a pinch (pixels, always positive).</summary>
        public float deltaPinch;
        public int touchCount = 1;
        /// <summary>The object under the finger (the Player says which one), or null.</summary>
        public GameObject pickedObject;
    }

    public static class EasyTouch
    {
        public delegate void TouchStartHandler(Gesture gesture);
        public delegate void TouchDownHandler(Gesture gesture);
        public delegate void TouchUpHandler(Gesture gesture);
        public delegate void SwipeHandler(Gesture gesture);
        public delegate void LongTapHandler(Gesture gesture);
        public delegate void TouchStart2FingersHandler(Gesture gesture);
        public delegate void SwipeStart2FingersHandler(Gesture gesture);
        public delegate void Swipe2FingersHandler(Gesture gesture);
        public delegate void PinchInHandler(Gesture gesture);
        public delegate void PinchOutHandler(Gesture gesture);

        public static event TouchStartHandler On_TouchStart;
        public static event TouchDownHandler On_TouchDown;
        public static event TouchUpHandler On_TouchUp;
        public static event SwipeHandler On_Swipe;
        public static event LongTapHandler On_LongTap;
        public static event TouchStart2FingersHandler On_TouchStart2Fingers;
        public static event SwipeStart2FingersHandler On_SwipeStart2Fingers;
        public static event Swipe2FingersHandler On_Swipe2Fingers;
        public static event PinchInHandler On_PinchIn;
        public static event PinchOutHandler On_PinchOut;

        /// <summary>Cameras added for picking (kept only so that they can be listed).</summary>
        public static readonly List<Camera> Cameras = new List<Camera>();

        public static void AddCamera(Camera cam, bool guiCam)
        {
            if (cam != null && !Cameras.Contains(cam)) Cameras.Add(cam);
        }

        public static void RemoveCamera(Camera cam) => Cameras.Remove(cam);

        /// <summary>
        /// Raises one event for the Player: eventName is the event's name with or without "On_"
        /// (TouchStart, TouchDown, TouchUp, Swipe, LongTap, TouchStart2Fingers, SwipeStart2Fingers,
        /// Swipe2Fingers, PinchIn, PinchOut). Returns false for an unknown name.
        /// </summary>
        public static bool Raise(string eventName, Gesture gesture)
        {
            var name = eventName.StartsWith("On_", StringComparison.Ordinal) ? eventName.Substring(3) : eventName;
            switch (name)
            {
                case "TouchStart": On_TouchStart?.Invoke(gesture); return true;
                case "TouchDown": On_TouchDown?.Invoke(gesture); return true;
                case "TouchUp": On_TouchUp?.Invoke(gesture); return true;
                case "Swipe": On_Swipe?.Invoke(gesture); return true;
                case "LongTap": On_LongTap?.Invoke(gesture); return true;
                case "TouchStart2Fingers": On_TouchStart2Fingers?.Invoke(gesture); return true;
                case "SwipeStart2Fingers": On_SwipeStart2Fingers?.Invoke(gesture); return true;
                case "Swipe2Fingers": On_Swipe2Fingers?.Invoke(gesture); return true;
                case "PinchIn": On_PinchIn?.Invoke(gesture); return true;
                case "PinchOut": On_PinchOut?.Invoke(gesture); return true;
                default: return false;
            }
        }
    }
}
