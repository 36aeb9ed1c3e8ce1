// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility (UIModule): state plus plain math.

namespace UnityEngine
{
    /// <summary>Root of a UI hierarchy.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
    }

    /// <summary>Alpha, interactivity and raycast blocking of a UI subtree.</summary>
    public class CanvasGroup : Behaviour
    {
        /// <summary>Opacity of the subtree (0..1).</summary>
        public float alpha { get; set; } = 1f;

        /// <summary>Whether the selectables below accept input.</summary>
        public bool interactable { get; set; } = true;

        /// <summary>Whether the subtree receives raycasts.</summary>
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>Whether groups above this one are ignored.</summary>
        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>Conversions between screen and rect space.</summary>
    public static class RectTransformUtility
    {
        /// <summary>Screen point into the local space of <paramref name="rect"/>, for an unrotated, unscaled canvas (the camera is not used).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 origin = rect.position;
            localPoint = new Vector2(screenPoint.x - origin.x, screenPoint.y - origin.y);
            return true;
        }
    }
}
