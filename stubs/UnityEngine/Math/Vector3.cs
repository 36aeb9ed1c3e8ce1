// Stand-in for UnityEngine.Vector3: a 3D vector with Unity's (left-handed) vector math.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 3D vector (x, y, z).</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        /// <summary>Components.</summary>
        public float x, y, z;

        /// <summary>Creates a vector.</summary>
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        /// <summary>(0, -1, 0).</summary>
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        /// <summary>(0, 0, 1).</summary>
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        /// <summary>Component by index (0..2).</summary>
        public float this[int i]
        {
            get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException(); }
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }

        /// <summary>Length.</summary>
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>Squared length.</summary>
        public float sqrMagnitude => x * x + y * y + z * z;
        /// <summary>Unit vector in the same direction (zero if too short).</summary>
        public Vector3 normalized
        {
            get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
        }

        /// <summary>Dot product.</summary>
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>Cross product.</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Distance between two points.</summary>
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        /// <summary>Linear interpolation with t clamped to [0,1].</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        /// <summary>Copy with its length clamped to maxLength.</summary>
        public static Vector3 ClampMagnitude(Vector3 v, float maxLength) =>
            v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;

        /// <summary>Projection of a vector onto another.</summary>
        public static Vector3 Project(Vector3 v, Vector3 onNormal)
        {
            float s = Dot(onNormal, onNormal);
            return s < 1e-12f ? zero : onNormal * (Dot(v, onNormal) / s);
        }

        /// <summary>Projection of a vector onto the plane with the given normal.</summary>
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 planeNormal) => v - Project(v, planeNormal);

        /// <summary>Unsigned angle in degrees between two vectors.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (d < 1e-15f) return 0f;
            return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }

        /// <summary>Angle in degrees from 'from' to 'to', signed by the rotation about axis.</summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float a = Angle(from, to);
            return Dot(axis, Cross(from, to)) < 0f ? -a : a;
        }

        /// <summary>Component-wise product.</summary>
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Component-wise minimum.</summary>
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));

        /// <summary>Component-wise maximum.</summary>
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        /// <summary>Sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        /// <summary>Difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        /// <summary>Scaling.</summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>Scaling.</summary>
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>Division by a scalar.</summary>
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>Approximate equality (as Unity: difference shorter than 1e-5).</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        /// <summary>Approximate inequality.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        /// <summary>Drops z.</summary>
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>Adds z = 0.</summary>
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        /// <summary>Exact component equality.</summary>
        public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
        /// <summary>Exact component equality.</summary>
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        /// <summary>Hash of the components.</summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <summary>"(x, y, z)" with two decimals.</summary>
        public override string ToString() => ToString("F2");
        /// <summary>"(x, y, z)" with the given numeric format.</summary>
        public string ToString(string format) =>
            "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture)
            + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ")";
    }
}
