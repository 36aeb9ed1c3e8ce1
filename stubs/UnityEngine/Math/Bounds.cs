// Stand-in for UnityEngine.Bounds and Ray: an axis-aligned box and a ray, used by the physics stand-in.
using System;

namespace UnityEngine
{
    /// <summary>An axis-aligned bounding box.</summary>
    public struct Bounds
    {
        /// <summary>Centre of the box.</summary>
        public Vector3 center;
        /// <summary>Half the size.</summary>
        public Vector3 extents;

        /// <summary>Creates a box from centre and size.</summary>
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        /// <summary>Full size.</summary>
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        /// <summary>Minimal corner.</summary>
        public Vector3 min => center - extents;
        /// <summary>Maximal corner.</summary>
        public Vector3 max => center + extents;

        /// <summary>Sets the box from its corners.</summary>
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }

        /// <summary>Grows the box to include a point.</summary>
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));

        /// <summary>True when the point is inside or on the surface.</summary>
        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        /// <summary>True when the boxes overlap (touching counts).</summary>
        public bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        /// <summary>Slab test: distance along the ray to the box (0 when the origin is inside).</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            distance = 0f;
            float tMin = 0f, tMax = float.PositiveInfinity;
            Vector3 lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo[i] || o > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }

        /// <summary>"Center: .., Extents: ..".</summary>
        public override string ToString() => "Center: " + center + ", Extents: " + extents;
    }

    /// <summary>A half-line from an origin along a unit direction.</summary>
    public struct Ray
    {
        Vector3 dir;

        /// <summary>Start point.</summary>
        public Vector3 origin;

        /// <summary>Creates a ray; the direction is normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        /// <summary>Unit direction.</summary>
        public Vector3 direction { get => dir; set => dir = value.normalized; }

        /// <summary>Point at the given distance along the ray.</summary>
        public Vector3 GetPoint(float distance) => origin + dir * distance;

        /// <summary>"Origin: .., Dir: ..".</summary>
        public override string ToString() => "Origin: " + origin + ", Dir: " + dir;
    }
}
