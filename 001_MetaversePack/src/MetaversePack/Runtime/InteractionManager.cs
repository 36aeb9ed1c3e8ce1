/*
 * Links interaction input with the UI. Awake publishes the inspector text through a static field,
 * and the static helpers forward to InGameMenu's hint actions or raise ActivateInteraction for its
 * subscribers.
 */
using System;
using TMPro;
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class InteractionManager : MonoBehaviour
    {
        public static event Action ActivateInteraction;
        public static Action CloseActiveInteraction;
        public static TMP_Text interactionText;
        [SerializeField] TMP_Text _interactionText;

        [Tooltip("Indica se l'interazione è ancora attiva")]
        public static bool interactionActive;

        private void Awake()
        {
            interactionText = _interactionText;
        }

        /// <summary>
        /// Resets the statics, including every ActivateInteraction subscriber, so no handler from
        /// this scene runs afterwards.
        /// </summary>
        void OnDestroy()
        {
            interactionText = null;
            ActivateInteraction = null;
            interactionActive = false;
        }

        public static void ShowHintBar()
        {
            InGameMenu.OnHintPanelEnter?.Invoke();
        }

        public static void HideHintBar()
        {
            InGameMenu.OnHintPanelExit?.Invoke();
        }

        public static void ButtonPressed()
        {
            ActivateInteraction?.Invoke();
        }
    }
}
