// Stand-in for Unity's Input System actions: InputAction (started/performed/canceled, ReadValue), its bindings
// to device controls and 2D-vector composites, InputActionMap and InputActionAsset.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>How an action reacts: Button (press/release) or Value (every change).</summary>
    public enum InputActionType
    {
        /// <summary>Every change of the value: started, performed, canceled at zero.</summary>
        Value,
        /// <summary>Press: started then performed; release: canceled.</summary>
        Button
    }

    /// <summary>An action bound to device controls; fires while enabled.</summary>
    public class InputAction
    {
        private readonly string name;
        private readonly InputActionType type;
        private readonly bool vector;
        // One entry per binding: a single control, or a composite's Up, Down, Left, Right.
        private readonly List<InputControl[]> bindings = new List<InputControl[]>();
        private Vector2 current;
        private bool inProgress;
        internal bool enabled;

        /// <summary>Creates an action; expectedControlType "Vector2" makes it read Vector2, else float.</summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            vector = expectedControlType == "Vector2";
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        /// <summary>Raised when the action starts (leaves its default).</summary>
        public event Action<CallbackContext> started;
        /// <summary>Raised on a press (Button) or on each value change (Value).</summary>
        public event Action<CallbackContext> performed;
        /// <summary>Raised on release / return to the default, or when disabled in progress.</summary>
        public event Action<CallbackContext> canceled;

        /// <summary>Binds a control path such as "&lt;Keyboard&gt;/space".</summary>
        public InputAction AddBinding(string path)
        {
            bindings.Add(new[] { InputState.Find(path) });
            return this;
        }

        /// <summary>Adds a "2DVector" (or "Dpad") composite; its parts come from With.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            if (composite != "2DVector" && composite != "Dpad")
            {
                throw new NotSupportedException("Composite " + composite);
            }
            var parts = new InputControl[4];
            bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

        /// <summary>Starts listening to the bound controls.</summary>
        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            InputState.enabled.Add(this);
            if (type != InputActionType.Button)
            {
                InputState.pending.Add(this);
            }
        }

        /// <summary>Stops listening; an action in progress is canceled.</summary>
        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            bool was = inProgress;
            Clear();
            InputState.enabled.Remove(this);
            InputState.pending.Remove(this);
            if (was)
            {
                Raise(canceled, 3);
            }
        }

        /// <summary>The current value (float or Vector2); default while disabled.</summary>
        public T ReadValue<T>() where T : struct => enabled ? As<T>(current) : default;

        internal void Clear()
        {
            enabled = false;
            inProgress = false;
            current = Vector2.zero;
        }

        internal bool Binds(InputControl control)
        {
            foreach (var b in bindings)
            {
                if (Array.IndexOf(b, control) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        // Recomputes the value (the most actuated binding wins) and fires the phase changes.
        internal void Refresh()
        {
            Vector2 v = Vector2.zero;
            foreach (var b in bindings)
            {
                Vector2 s = b.Length == 1 ? b[0].value : new Vector2(Part(b[3]) - Part(b[2]), Part(b[0]) - Part(b[1])).normalized;
                if (s.sqrMagnitude > v.sqrMagnitude)
                {
                    v = s;
                }
            }
            if (v.Equals(current))
            {
                return;
            }
            current = v;
            bool active = type == InputActionType.Button ? v.x >= 0.5f : v.sqrMagnitude > 0f;
            if (active && !inProgress)
            {
                inProgress = true;
                Raise(started, 1);
                Raise(performed, 2);
            }
            else if (active && type != InputActionType.Button)
            {
                Raise(performed, 2);
            }
            else if (!active && inProgress)
            {
                inProgress = false;
                Raise(canceled, 3);
            }
        }

        private static float Part(InputControl c) => c == null ? 0f : c.value.x;

        internal T As<T>(Vector2 v) where T : struct
        {
            if (typeof(T) == typeof(Vector2) && vector)
            {
                return (T)(object)v;
            }
            if (typeof(T) == typeof(float) && !vector)
            {
                return (T)(object)v.x;
            }
            throw new InvalidOperationException("Cannot read a " + typeof(T).Name + " from action " + name);
        }

        // Each handler runs on its own; an exception is logged, as Unity does.
        private void Raise(Action<CallbackContext> handlers, int phase)
        {
            if (handlers == null)
            {
                return;
            }
            var context = new CallbackContext(this, phase, current);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try
                {
                    h(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>What a callback receives: the phase and the value at that moment.</summary>
        public readonly struct CallbackContext
        {
            private readonly InputAction action;
            private readonly int phase;
            private readonly Vector2 value;

            internal CallbackContext(InputAction action, int phase, Vector2 value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            /// <summary>True in the performed callback.</summary>
            public bool performed => phase == 2;

            /// <summary>The action's value (float or Vector2).</summary>
            public T ReadValue<T>() where T : struct => action == null ? default : action.As<T>(value);
        }

        /// <summary>Fills the parts of a 2D-vector composite.</summary>
        public readonly struct CompositeSyntax
        {
            private readonly InputControl[] parts;

            internal CompositeSyntax(InputControl[] parts)
            {
                this.parts = parts;
            }

            /// <summary>Binds part "Up", "Down", "Left" or "Right" to a control path.</summary>
            public CompositeSyntax With(string part, string path)
            {
                int i = Array.IndexOf(new[] { "up", "down", "left", "right" }, part.ToLowerInvariant());
                if (i < 0)
                {
                    throw new ArgumentException("Unknown composite part " + part);
                }
                parts[i] = InputState.Find(path);
                return this;
            }
        }
    }

    /// <summary>A named group of actions, enabled and disabled together.</summary>
    public class InputActionMap
    {
        private readonly string name;
        private readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>Creates an empty map.</summary>
        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        /// <summary>Adds an action named "map/name"; expectedControlLayout "Vector2" for 2D values.</summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string expectedControlLayout = null)
        {
            var a = new InputAction(this.name + "/" + name, type, binding, expectedControlLayout);
            actions.Add(a);
            return a;
        }

        /// <summary>Enables every action.</summary>
        public void Enable() => actions.ForEach(a => a.Enable());

        /// <summary>Disables every action.</summary>
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    /// <summary>An input actions asset (only referenced by a serialized field).</summary>
    public class InputActionAsset : ScriptableObject
    {
    }
}
