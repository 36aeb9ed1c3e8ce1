// Stand-in for Unity UI's Graphic, MaskableGraphic, Image and RawImage: colour, art and cross-fade state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of every visible UI element.</summary>
    public abstract class Graphic : UIBehaviour
    {
        private Color fadeFrom = new Color(1f, 1f, 1f, 1f);
        private Color fadeTo = new Color(1f, 1f, 1f, 1f);
        private float fadeStart;
        private float fadeLength;

        /// <summary>Base colour.</summary>
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>Whether the element is a target of pointer raycasts.</summary>
        public bool raycastTarget { get; set; } = true;

        /// <summary>
        /// Host API: the render tint the cross-fades tween over game time (Unity keeps it on the
        /// CanvasRenderer); multiply it with <see cref="color"/> for what is shown.
        /// </summary>
        public Color crossFadeColor
        {
            get
            {
                float t = fadeLength <= 0f ? 1f : System.Math.Clamp((Time.time - fadeStart) / fadeLength, 0f, 1f);
                return new Color(fadeFrom.r + (fadeTo.r - fadeFrom.r) * t, fadeFrom.g + (fadeTo.g - fadeFrom.g) * t,
                    fadeFrom.b + (fadeTo.b - fadeFrom.b) * t, fadeFrom.a + (fadeTo.a - fadeFrom.a) * t);
            }
        }

        /// <summary>Tweens the render tint to a colour (alpha too when <paramref name="useAlpha"/>); time scale is not modelled.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color now = crossFadeColor;
            FadeTo(new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : now.a), duration);
        }

        /// <summary>Tweens the render alpha; time scale is not modelled.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color now = crossFadeColor;
            FadeTo(new Color(now.r, now.g, now.b, alpha), duration);
        }

        private void FadeTo(Color target, float duration)
        {
            fadeFrom = crossFadeColor;
            fadeTo = target;
            fadeStart = Time.time;
            fadeLength = duration;
        }
    }

    /// <summary>A graphic that masks can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>Shows a sprite.</summary>
    public class Image : MaskableGraphic
    {
        /// <summary>The sprite shown.</summary>
        public Sprite sprite { get; set; }
    }

    /// <summary>Shows a texture.</summary>
    public class RawImage : MaskableGraphic
    {
        /// <summary>The texture shown.</summary>
        public Texture texture { get; set; }
    }
}
