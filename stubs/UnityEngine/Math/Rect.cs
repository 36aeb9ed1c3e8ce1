// Stand-in for UnityEngine.Rect: a 2D rectangle (x, y, width, height).
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 2D rectangle given by position and size.</summary>
    public struct Rect
    {
        /// <summary>Left edge.</summary>
        public float x;
        /// <summary>Bottom edge.</summary>
        public float y;
        /// <summary>Width.</summary>
        public float width;
        /// <summary>Height.</summary>
        public float height;

        /// <summary>Creates a rectangle.</summary>
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        /// <summary>(width, height).</summary>
        public Vector2 size => new Vector2(width, height);
        /// <summary>"(x:.., y:.., width:.., height:..)".</summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }
}
