// Stand-in for TextMesh Pro's TMP_Dropdown: the option list, the chosen index and its event.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A drop-down list of options.</summary>
    public class TMP_Dropdown : Selectable
    {
        private int current;

        /// <summary>One option of the list.</summary>
        public class OptionData
        {
            /// <summary>Creates an option with a text.</summary>
            public OptionData(string text)
            {
                this.text = text;
            }

            /// <summary>The option's text.</summary>
            public string text { get; set; }
        }

        /// <summary>Event raised with the new index.</summary>
        public class DropdownEvent : UnityEvent<int>
        {
        }

        /// <summary>Raised when <see cref="value"/> changes.</summary>
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The options.</summary>
        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>Label showing the chosen option's text, if any.</summary>
        public TMP_Text captionText { get; set; }

        /// <summary>Index of the chosen option, clamped to the list; a change raises onValueChanged.</summary>
        public int value
        {
            get => current;
            set => Set(value, true);
        }

        /// <summary>Sets the index without raising onValueChanged.</summary>
        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        /// <summary>Removes every option and resets the index to 0.</summary>
        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        /// <summary>Appends options.</summary>
        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        /// <summary>Appends options made from texts.</summary>
        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = current < options.Count ? options[current].text : "";
            }
        }

        private void Set(int input, bool notify)
        {
            if (options.Count == 0)
            {
                return;
            }
            int clamped = System.Math.Clamp(input, 0, options.Count - 1);
            if (clamped == current)
            {
                return;
            }
            current = clamped;
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }
}
