// Stand-in for TextMesh Pro's TMP_InputField: text, focus and the edit events.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A text input field.</summary>
    public class TMP_InputField : Selectable
    {
        private string content = "";

        /// <summary>Event raised with the field's text on submit or end of edit.</summary>
        public class SubmitEvent : UnityEvent<string>
        {
        }

        /// <summary>Event raised with the field's text when it changes.</summary>
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Raised when the text changes.</summary>
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Raised when editing ends (Enter or focus lost).</summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>Raised on Enter.</summary>
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        /// <summary>Raised with the text when the field gets focus (host: the example wires inspector calls to it).</summary>
        public SubmitEvent onSelect { get; set; } = new SubmitEvent();

        /// <summary>Raised with the text when the field loses focus (host: as onSelect).</summary>
        public SubmitEvent onDeselect { get; set; } = new SubmitEvent();

        /// <summary>The text (never null); a change raises onValueChanged.</summary>
        public string text
        {
            get => content;
            set
            {
                value ??= "";
                if (value == content)
                {
                    return;
                }
                content = value;
                onValueChanged.Invoke(content);
            }
        }

        /// <summary>Whether the field has keyboard focus.</summary>
        public bool isFocused { get; private set; }

        /// <summary>Gives the field focus (when enabled and interactable) and selects it.</summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            Select();
            if (!isFocused)
            {
                isFocused = true;
                onSelect.Invoke(content);
            }
        }

        /// <summary>Takes the focus away; ending an edit raises onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(content);
            onDeselect.Invoke(content);
        }
    }
}
