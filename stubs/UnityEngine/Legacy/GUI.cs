// Stand-in for Unity's immediate-mode GUI: there is no window to draw in, so a label is only kept.
namespace UnityEngine
{
    /// <summary>
    /// Text style of an immediate-mode control.
    /// </summary>
    public class GUIStyle
    {
        /// <summary>Font size in points.</summary>
        public int fontSize;
    }

    /// <summary>
    /// Immediate-mode GUI calls made from OnGUI.
    /// </summary>
    public static class GUI
    {
        /// <summary>Text of the last label drawn (host: what the screen would show).</summary>
        public static string LastLabel { get; private set; }

        /// <summary>Draws a label: records its text.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            LastLabel = text;
        }
    }
}
