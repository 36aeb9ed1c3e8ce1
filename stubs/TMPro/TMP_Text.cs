// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: the text as state, measured plainly.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Base of the TextMesh Pro labels.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private string content = "";

        /// <summary>The text (never null).</summary>
        public virtual string text
        {
            get => content;
            set => content = value ?? "";
        }

        private const float fontSize = 36f;

        /// <summary>Sets the text.</summary>
        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Regenerates the mesh; there is none here, so the measure is always current.</summary>
        public void ForceMeshUpdate()
        {
        }

        /// <summary>Size of the rendered text at 36 pt: tags stripped, half a point per character wide, 1.2 points per line high.</summary>
        public Vector2 GetRenderedValues()
        {
            string plain = Regex.Replace(content, "<[^>]*>", "");
            if (plain.Length == 0)
            {
                return new Vector2(0f, 0f);
            }
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = System.Math.Max(longest, line.Length);
            }
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
    }

    /// <summary>A TextMesh Pro label on a canvas (the concrete label the host's scenes add).</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
