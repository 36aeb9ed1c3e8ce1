// Stand-in for Unity's Input System EnhancedTouch: finger down/move/up events, raised while enabled.
using System;
using System.Collections.Generic;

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
        private static readonly Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();

        internal Touch(Vector2 screenPosition)
        {
            this.screenPosition = screenPosition;
        }

        /// <summary>Screen position in pixels.</summary>
        public Vector2 screenPosition { get; }

        /// <summary>A finger touched the screen.</summary>
        public static event Action<Finger> onFingerDown;
        /// <summary>A finger left the screen.</summary>
        public static event Action<Finger> onFingerUp;
        /// <summary>A finger moved.</summary>
        public static event Action<Finger> onFingerMove;

        // Host: finger down/move at a position, or up.
        internal static void Set(int index, Vector2 position, bool down)
        {
            if (!fingers.TryGetValue(index, out var f))
            {
                fingers[index] = f = new Finger();
            }
            var handlers = down ? (f.down ? onFingerMove : onFingerDown) : (f.down ? onFingerUp : null);
            if (down)
            {
                f.currentTouch = new Touch(position);
            }
            f.down = down;
            if (EnhancedTouchSupport.count > 0 && handlers != null)
            {
                foreach (Action<Finger> h in handlers.GetInvocationList())
                {
                    try
                    {
                        h(f);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        internal static void Reset()
        {
            fingers.Clear();
            onFingerDown = onFingerUp = onFingerMove = null;
            EnhancedTouchSupport.count = 0;
        }
    }

    /// <summary>A finger (the same object for every touch of that finger).</summary>
    public class Finger
    {
        internal bool down;

        /// <summary>The finger's last touch.</summary>
        public Touch currentTouch { get; internal set; }

        /// <summary>Where the finger is.</summary>
        public Vector2 screenPosition => currentTouch.screenPosition;
    }
}
