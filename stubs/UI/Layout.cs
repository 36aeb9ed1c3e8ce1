// Stand-in for Unity UI's layout groups, and UnityEngine's RectOffset and TextAnchor: layout settings as state.
namespace UnityEngine
{
    /// <summary>Offsets of the sides (left and right are the ones used).</summary>
    public class RectOffset
    {
        /// <summary>Left offset.</summary>
        public int left { get; set; }

        /// <summary>Right offset.</summary>
        public int right { get; set; }
    }

    /// <summary>Where content is anchored in its rect.</summary>
    public enum TextAnchor
    {
        /// <summary>Upper left.</summary>
        UpperLeft,
        /// <summary>Upper centre.</summary>
        UpperCenter,
        /// <summary>Upper right.</summary>
        UpperRight,
        /// <summary>Middle left.</summary>
        MiddleLeft,
        /// <summary>Middle centre.</summary>
        MiddleCenter,
        /// <summary>Middle right.</summary>
        MiddleRight,
        /// <summary>Lower left.</summary>
        LowerLeft,
        /// <summary>Lower centre.</summary>
        LowerCenter,
        /// <summary>Lower right.</summary>
        LowerRight
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    /// <summary>Base of the layout groups (settings only; children are not moved).</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>Inner padding.</summary>
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>Alignment of the children.</summary>
        public TextAnchor childAlignment { get; set; }
    }

    /// <summary>Base of the horizontal and vertical layout groups.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>Space between children.</summary>
        public float spacing { get; set; }

        /// <summary>Whether the group sets the children's widths.</summary>
        public bool childControlWidth { get; set; } = true;

        /// <summary>Whether the group sets the children's heights.</summary>
        public bool childControlHeight { get; set; } = true;

        /// <summary>Whether children expand to fill the width.</summary>
        public bool childForceExpandWidth { get; set; } = true;

        /// <summary>Whether children expand to fill the height.</summary>
        public bool childForceExpandHeight { get; set; } = true;
    }

    /// <summary>Lays children out in a row.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
