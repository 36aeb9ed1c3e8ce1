/*
 * Holds the vibration strength and duration to use for an XR controller, and implements the
 * pointer enter and click interfaces so the EventSystem calls this component when a pointer hovers
 * over or clicks its object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace MetaversePack.Runtime
{
    public class HoverControllerXR : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        // Haptic feedback vibration power for the controller while hovering and clicking the button.
        public float FeedBackForce = 0.4f;

        // Haptic feedback vibration duration in seconds for the controller while hovering and clicking the button.
        public float Duration = 0.02f;
        
        /// <summary>
        /// Looks up the EventSystem's current input module on every read. It returns null when that
        /// module is not an XRUIInputModule, because it uses an as-cast.
        /// </summary>
        public XRUIInputModule InputModule
        {
            get
            {
                return EventSystem.current.currentInputModule as XRUIInputModule;
            }
        }

        /// <summary>
        /// Callback when this control is highlighted.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Callback when clicked.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
