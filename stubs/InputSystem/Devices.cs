// Stand-in for Unity's Input System devices and controls (Keyboard, Mouse, Pointer, Gamepad, ButtonControl,
// Vector2Control) and the host API InputHost that plays them. One device of each kind always exists.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    /// <summary>One control of a device (a key, a button, a stick); holds its current value.</summary>
    public class InputControl
    {
        internal readonly string name;
        internal readonly bool isVector;
        internal bool resetsEachFrame;
        internal Vector2 value;
        // Time.frameCount of the last press (buttons) or change (vectors).
        internal int stamp = int.MinValue;

        internal InputControl(InputDevice device, string name, bool isVector)
        {
            this.device = device ?? (InputDevice)this;
            this.name = name;
            this.isVector = isVector;
        }

        /// <summary>The device the control belongs to.</summary>
        public InputDevice device { get; }

        internal bool down => value.x >= 0.5f;

        /// <summary>"/Keyboard/space".</summary>
        public override string ToString() => ReferenceEquals(device, this) ? "/" + name : "/" + device.name + "/" + name;

        // A new value from the device: stamps presses, reports device use, updates the enabled actions bound here.
        internal void Change(Vector2 v)
        {
            if (v.Equals(value))
            {
                return;
            }
            bool wasDown = down;
            value = v;
            if (isVector || (down && !wasDown))
            {
                stamp = Time.frameCount;
            }
            if (v.x != 0f || v.y != 0f)
            {
                InputUser.DeviceUsed(this);
            }
            InputState.Notify(this);
        }
    }

    /// <summary>A device: its controls by name.</summary>
    public class InputDevice : InputControl
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name, string buttons, string vectors) : base(null, name, false)
        {
            foreach (var b in buttons.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                controls[b] = new ButtonControl(this, b);
            }
            foreach (var v in vectors.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                controls[v] = new Vector2Control(this, v);
            }
        }
    }

    /// <summary>The keyboard: one button per key, by Unity's key names ("space", "w", "escape", "leftShift", "enter"...).</summary>
    public class Keyboard : InputDevice
    {
        internal Keyboard() : base("Keyboard", Keys(), "")
        {
        }

        /// <summary>The keyboard (always present).</summary>
        public static Keyboard current => InputState.keyboard;

        /// <summary>The Enter key.</summary>
        public ButtonControl enterKey => (ButtonControl)controls["enter"];

        /// <summary>The keypad's Enter key.</summary>
        public ButtonControl numpadEnterKey => (ButtonControl)controls["numpadEnter"];

        private static string Keys()
        {
            string keys = "space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals "
                + "leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu escape leftArrow rightArrow "
                + "upArrow downArrow backspace pageDown pageUp home end insert delete capsLock numLock printScreen scrollLock pause "
                + "numpadEnter numpadDivide numpadMultiply numpadPlus numpadMinus numpadPeriod numpadEquals";
            for (char c = 'a'; c <= 'z'; c++)
            {
                keys += " " + c;
            }
            for (int i = 0; i <= 9; i++)
            {
                keys += " " + i + " numpad" + i;
            }
            for (int i = 1; i <= 12; i++)
            {
                keys += " f" + i;
            }
            return keys;
        }
    }

    /// <summary>A pointing device; here the mouse is the only one.</summary>
    public class Pointer : InputDevice
    {
        internal Pointer(string name, string buttons) : base(name, buttons, "position delta scroll")
        {
            controls["delta"].resetsEachFrame = true;
            controls["scroll"].resetsEachFrame = true;
        }

        /// <summary>The pointer used last (the mouse).</summary>
        public static Pointer current => InputState.mouse;

        /// <summary>Screen position in pixels.</summary>
        public Vector2Control position => (Vector2Control)controls["position"];

        /// <summary>Movement since the last frame (back to zero one frame after it was set).</summary>
        public Vector2Control delta => (Vector2Control)controls["delta"];
    }

    /// <summary>The mouse: position, delta, scroll, leftButton, rightButton, middleButton.</summary>
    public class Mouse : Pointer
    {
        internal Mouse() : base("Mouse", "leftButton rightButton middleButton")
        {
        }

        /// <summary>The mouse (always present).</summary>
        public new static Mouse current => InputState.mouse;

        /// <summary>Moves the cursor: the position control takes the new value.</summary>
        public void WarpCursorPosition(Vector2 position)
        {
            controls["position"].Change(position);
        }
    }

    /// <summary>The gamepad: sticks, dpad and buttons by Unity's names (buttonSouth, start, leftStickPress...).</summary>
    public class Gamepad : InputDevice
    {
        internal Gamepad() : base("Gamepad", "buttonSouth buttonEast buttonWest buttonNorth start select leftStickPress rightStickPress "
            + "leftShoulder rightShoulder leftTrigger rightTrigger", "leftStick rightStick dpad")
        {
        }
    }

    /// <summary>Host-only API (the example's console and the tests play the devices with it).</summary>
    public static class InputHost
    {
        /// <summary>Presses and releases a button: "space", "e", "&lt;Keyboard&gt;/escape", "mouse/leftButton", "gamepad/buttonSouth".</summary>
        public static void Press(string control)
        {
            Set(control, 1f);
            Set(control, 0f);
        }

        /// <summary>Sets a button: 1 holds it, 0 releases it.</summary>
        public static void Set(string control, float value)
        {
            var c = Check(control, false);
            c.Change(new Vector2(value, 0f));
        }

        /// <summary>Sets a Vector2 control ("mouse/position", "mouse/delta", "gamepad/leftStick"); mouse delta and scroll return to zero after one frame.</summary>
        public static void Set(string control, Vector2 value)
        {
            Check(control, true).Change(value);
        }

        /// <summary>True while the button is held (for the legacy Input.GetKey).</summary>
        public static bool IsHeld(string control) => Check(control, false).down;

        private static InputControl Check(string control, bool vector)
        {
            var c = InputState.Find(control);
            if (c.isVector != vector)
            {
                throw new ArgumentException(control + (vector ? " is a button: give 1 or 0" : " needs a value x,y"));
            }
            return c;
        }
    }

    // The devices, the enabled actions and the per-frame work.
    internal static class InputState
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        internal static readonly Gamepad gamepad = new Gamepad();
        internal static readonly List<InputAction> enabled = new List<InputAction>();
        internal static readonly List<InputAction> pending = new List<InputAction>();

        static InputState()
        {
            Engine.FrameStart += OnFrame;
            Engine.ResetHooks += Reset;
        }

        // "<Keyboard>/space", "keyboard/space", "/Keyboard/space" or a bare name (keyboard, then mouse, then gamepad).
        internal static InputControl Find(string path)
        {
            string p = path.Trim().Replace("<", "").Replace(">", "").TrimStart('/');
            int slash = p.IndexOf('/');
            string dev = slash < 0 ? null : p.Substring(0, slash).ToLowerInvariant();
            string ctl = slash < 0 ? p : p.Substring(slash + 1);
            foreach (InputDevice d in new InputDevice[] { keyboard, mouse, gamepad })
            {
                string n = d.name.ToLowerInvariant();
                if ((dev == null || dev == n || (dev == "pointer" && d == mouse)) && d.controls.TryGetValue(ctl, out var c))
                {
                    return c;
                }
            }
            throw new ArgumentException("Unknown input control: " + path);
        }

        internal static void Notify(InputControl control)
        {
            foreach (var a in enabled.ToArray())
            {
                if (a.Binds(control))
                {
                    a.Refresh();
                }
            }
        }

        // Value actions enabled with a control already held start now; mouse delta/scroll fall back to zero.
        private static void OnFrame()
        {
            foreach (var a in pending.ToArray())
            {
                pending.Remove(a);
                a.Refresh();
            }
            foreach (var c in mouse.controls.Values)
            {
                if (c.resetsEachFrame && c.stamp < Time.frameCount - 1)
                {
                    c.Change(Vector2.zero);
                }
            }
        }

        // Engine.Reset: everything released silently, actions disabled, static subscribers dropped.
        private static void Reset()
        {
            foreach (InputDevice d in new InputDevice[] { keyboard, mouse, gamepad })
            {
                foreach (var c in d.controls.Values)
                {
                    c.value = Vector2.zero;
                    c.stamp = int.MinValue;
                }
            }
            foreach (var a in enabled.ToArray())
            {
                a.Clear();
            }
            enabled.Clear();
            pending.Clear();
            InputUser.Reset();
            Touch.Reset();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A key or button (value 0 or 1; pressed from 0.5).</summary>
    public class ButtonControl : InputControl
    {
        internal ButtonControl(InputDevice device, string name) : base(device, name, false)
        {
        }

        /// <summary>True if it went down in this frame (a press between frames counts for the next frame).</summary>
        public bool wasPressedThisFrame => stamp >= Time.frameCount - 1;
    }

    /// <summary>A 2D control (stick, position, delta).</summary>
    public class Vector2Control : InputControl
    {
        internal Vector2Control(InputDevice device, string name) : base(device, name, true)
        {
        }

        /// <summary>The current value.</summary>
        public Vector2 ReadValue() => value;
    }
}
