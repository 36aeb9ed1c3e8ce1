using System.Collections;
using UnityEngine;

namespace NormelorUtility
{
    /// <summary>
    /// Small helpers shared by the UI scripts.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Fades the group's alpha to the target over the given seconds, in a coroutine run by host.
        /// </summary>
        public static Coroutine FadeCanvasGroup(CanvasGroup canvasGroup, float alpha, float seconds, MonoBehaviour host)
        {
            return FadeCanvasGroup(canvasGroup, alpha, seconds, host, false, canvasGroup.interactable);
        }

        /// <summary>
        /// Same fade; unscaledTime uses real frame time, and interactable is applied to the group's
        /// interactable and blocksRaycasts flags when the fade ends.
        /// </summary>
        public static Coroutine FadeCanvasGroup(CanvasGroup canvasGroup, float alpha, float seconds, MonoBehaviour host,
            bool unscaledTime, bool interactable)
        {
            return host.StartCoroutine(Fade(canvasGroup, alpha, seconds, unscaledTime, interactable));
        }

        static IEnumerator Fade(CanvasGroup canvasGroup, float alpha, float seconds, bool unscaledTime, bool interactable)
        {
            float start = canvasGroup.alpha;
            for (float t = 0; t < seconds; t += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasGroup.alpha = Mathf.Lerp(start, alpha, t / seconds);
                yield return null;
            }

            canvasGroup.alpha = alpha;
            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = interactable;
        }
    }
}
