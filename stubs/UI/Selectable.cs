// Stand-in for Unity UI's Selectable, Button, Slider and Scrollbar: interactivity, values and their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the UI controls a user can interact with.</summary>
    public class Selectable : UIBehaviour
    {
        /// <summary>Whether the control accepts input (its own flag).</summary>
        public bool interactable { get; set; } = true;

        /// <summary>False when the control or an enabled CanvasGroup above it (up to one with ignoreParentGroups) is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null)
                {
                    continue;
                }
                if (group.enabled && !group.interactable)
                {
                    return false;
                }
                if (group.ignoreParentGroups)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>Makes this the selected object of the current event system.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    /// <summary>A push button.</summary>
    public class Button : Selectable
    {
        /// <summary>Event raised on click.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>Listeners run when the button is clicked.</summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>A slider between minValue and maxValue.</summary>
    public class Slider : Selectable
    {
        private float min;
        private float max = 1f;
        private float current;

        /// <summary>Event raised with the new value.</summary>
        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>Raised when <see cref="value"/> changes.</summary>
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Lower bound; changing it re-clamps the value.</summary>
        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current, true);
            }
        }

        /// <summary>Upper bound; changing it re-clamps the value.</summary>
        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current, true);
            }
        }

        /// <summary>The value, clamped to the bounds; a change raises onValueChanged.</summary>
        public float value
        {
            get => current;
            set => Set(value, true);
        }

        /// <summary>Sets the value without raising onValueChanged.</summary>
        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float clamped = min <= max ? Math.Clamp(input, min, max) : Math.Clamp(input, max, min);
            if (clamped == current)
            {
                return;
            }
            current = clamped;
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }

    /// <summary>A scrollbar with a 0..1 value.</summary>
    public class Scrollbar : Selectable
    {
        private float current;

        /// <summary>Direction of the bar.</summary>
        public enum Direction
        {
            /// <summary>Left to right.</summary>
            LeftToRight,
            /// <summary>Right to left.</summary>
            RightToLeft,
            /// <summary>Bottom to top.</summary>
            BottomToTop,
            /// <summary>Top to bottom.</summary>
            TopToBottom
        }

        /// <summary>Event raised with the new value.</summary>
        public class ScrollEvent : UnityEvent<float>
        {
        }

        /// <summary>Raised when <see cref="value"/> changes.</summary>
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        /// <summary>Direction of the bar.</summary>
        public Direction direction { get; set; }

        /// <summary>Position, clamped to 0..1; a change raises onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                float clamped = Math.Clamp(value, 0f, 1f);
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }
}
