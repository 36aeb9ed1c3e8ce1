// Stand-in for Unity's Input System EnhancedTouch: the finger down/move/up events (nothing raises them here).
using System;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    /// <summary>Turns the finger events on and off (counted).</summary>
    public static class EnhancedTouchSupport
    {
        internal static int count;

        /// <summary>Turns finger events on.</summary>
        public static void Enable() => count++;

        /// <summary>Turns finger events off once every Enable is matched.</summary>
        public static void Disable() => count = Math.Max(0, count - 1);
    }

    /// <summary>One touch: where the finger is; the finger events.</summary>
    public struct Touch
    {
        /// <summary>Screen position in pixels.</summary>
        public Vector2 screenPosition { get; }

        /// <summary>A finger touched the screen.</summary>
        public static event Action<Finger> onFingerDown;
        /// <summary>A finger left the screen.</summary>
        public static event Action<Finger> onFingerUp;
        /// <summary>A finger moved.</summary>
        public static event Action<Finger> onFingerMove;

        internal static void Reset()
        {
            onFingerDown = onFingerUp = onFingerMove = null;
            EnhancedTouchSupport.count = 0;
        }
    }

    /// <summary>A finger (the same object for every touch of that finger).</summary>
    public class Finger
    {
        /// <summary>The finger's last touch.</summary>
        public Touch currentTouch { get; internal set; }

        /// <summary>Where the finger is.</summary>
        public Vector2 screenPosition => currentTouch.screenPosition;
    }
}
