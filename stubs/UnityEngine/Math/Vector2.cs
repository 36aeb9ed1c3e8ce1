// Stand-in for UnityEngine.Vector2: a 2D vector with real math.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 2D vector (x, y).</summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>Components.</summary>
        public float x, y;

        /// <summary>Creates a vector.</summary>
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        /// <summary>(0, 0).</summary>
        public static Vector2 zero => new Vector2(0f, 0f);
        /// <summary>(1, 1).</summary>
        public static Vector2 one => new Vector2(1f, 1f);

        /// <summary>Length.</summary>
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        /// <summary>Squared length.</summary>
        public float sqrMagnitude => x * x + y * y;
        /// <summary>Unit vector in the same direction (zero if too short).</summary>
        public Vector2 normalized
        {
            get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
        }

        /// <summary>Distance between two points.</summary>
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        /// <summary>Linear interpolation with t clamped to [0,1].</summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        /// <summary>Sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        /// <summary>Difference.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        /// <summary>Scaling.</summary>
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        /// <summary>Division by a scalar.</summary>
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>Approximate equality.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
        /// <summary>Approximate inequality.</summary>
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        /// <summary>Exact component equality.</summary>
        public bool Equals(Vector2 o) => x == o.x && y == o.y;
        /// <summary>Exact component equality.</summary>
        public override bool Equals(object o) => o is Vector2 v && Equals(v);
        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <summary>"(x, y)" with two decimals.</summary>
        public override string ToString() => ToString("F2");
        /// <summary>"(x, y)" with the given numeric format.</summary>
        public string ToString(string format) =>
            "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ")";
    }
}
