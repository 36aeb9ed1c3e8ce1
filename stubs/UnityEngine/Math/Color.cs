// Stand-in for UnityEngine.Color and ColorUtility: RGBA colours and HTML colour strings.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>An RGBA colour with float components (normally 0..1).</summary>
    public struct Color : IEquatable<Color>
    {
        /// <summary>Components.</summary>
        public float r, g, b, a;

        /// <summary>Creates a colour.</summary>
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        /// <summary>Creates an opaque colour.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        /// <summary>Opaque white.</summary>
        public static Color white => new Color(1f, 1f, 1f, 1f);


        /// <summary>Exact component equality.</summary>
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        /// <summary>Exact component equality.</summary>
        public override bool Equals(object o) => o is Color c && Equals(c);
        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>"RGBA(r, g, b, a)".</summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
        }
    }

    /// <summary>Conversions between colours and HTML colour strings.</summary>
    public static class ColorUtility
    {
        /// <summary>Parses "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" ("#" required).</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string h = htmlString.Substring(1);
            if (htmlString[0] != '#')
            {
                return false;
            }
            if (h.Length == 3 || h.Length == 4)
            {
                string e = "";
                foreach (char ch in h) e += new string(ch, 2);
                h = e;
            }
            if (h.Length == 6) h += "FF";
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
            return true;
        }

        /// <summary>"RRGGBB" hex of a colour.</summary>
        public static string ToHtmlStringRGB(Color color) =>
            Byte(color.r).ToString("X2") + Byte(color.g).ToString("X2") + Byte(color.b).ToString("X2");

        static int Byte(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255f);
    }
}
