// Stand-in for Simple Scroll-Snap (DanielLochner.Assets.SimpleScrollSnap): the panels are the
// children of Content, laid side by side; Content scrolls so the current panel sits at the view.
using UnityEngine;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    /// <summary>A snapping scroll view of panels.</summary>
    public class SimpleScrollSnap : MonoBehaviour
    {
        [SerializeField] private RectTransform content;

        /// <summary>The panels' parent (this object's transform when not set).</summary>
        public RectTransform Content => content != null ? content : transform as RectTransform;

        /// <summary>Number of panels.</summary>
        public int NumberOfPanels => ContentTransform.childCount;

        /// <summary>Index of the panel shown.</summary>
        public int CurrentPanel { get; private set; }

        private Transform ContentTransform => content != null ? content : transform;

        private float Width => transform is RectTransform view ? view.rect.width : 1;

        /// <summary>Shows the next panel (stays on the last one).</summary>
        public void GoToNextPanel()
        {
            GoToPanel(CurrentPanel + 1);
        }

        /// <summary>Shows the panel at index, clamped to the panels.</summary>
        public void GoToPanel(int index)
        {
            CurrentPanel = Mathf.Clamp(index, 0, Mathf.Max(0, NumberOfPanels - 1));
            ContentTransform.localPosition = new Vector3(-CurrentPanel * Width, 0, 0);
        }

        /// <summary>Adds a copy of panel as the last panel.</summary>
        public void AddToBack(GameObject panel)
        {
            Instantiate(panel, ContentTransform, false).transform.localPosition = new Vector3((NumberOfPanels - 1) * Width, 0, 0);
        }

        /// <summary>Removes the last panel at once.</summary>
        public void RemoveFromBack()
        {
            if (NumberOfPanels > 0)
            {
                DestroyImmediate(ContentTransform.GetChild(NumberOfPanels - 1).gameObject);
                GoToPanel(CurrentPanel);
            }
        }
    }
}
