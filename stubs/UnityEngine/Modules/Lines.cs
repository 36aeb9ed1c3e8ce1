// Stand-in for Unity's LineRenderer (positions, Ramer–Douglas–Peucker Simplify, widths, gradient)
// and Gradient (colour and alpha keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A colour key of a gradient.</summary>
    public struct GradientColorKey
    {
        /// <summary>Colour of the key.</summary>
        public Color color;
        /// <summary>Time 0..1.</summary>
        public float time;

        /// <summary>Creates a key.</summary>
        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>An alpha key of a gradient.</summary>
    public struct GradientAlphaKey
    {
        /// <summary>Alpha of the key.</summary>
        public float alpha;
        /// <summary>Time 0..1.</summary>
        public float time;

        /// <summary>Creates a key.</summary>
        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Colour and alpha keys over 0..1.</summary>
    public class Gradient
    {
        GradientColorKey[] ck = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] ak = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>Colour keys (a copy), sorted by time.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])ck.Clone();
            set
            {
                ck = (GradientColorKey[])value.Clone();
                Array.Sort(ck, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Alpha keys (a copy), sorted by time.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])ak.Clone();
            set
            {
                ak = (GradientAlphaKey[])value.Clone();
                Array.Sort(ak, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Sets both key lists.</summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        internal Gradient Copy() => new Gradient { ck = (GradientColorKey[])ck.Clone(), ak = (GradientAlphaKey[])ak.Clone() };
    }

    /// <summary>A polyline renderer: positions, widths and a colour gradient.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };
        Gradient gradient = new Gradient();

        /// <summary>Width at the start.</summary>
        public float startWidth { get; set; } = 1f;

        /// <summary>Colour along the line (get and set copy it).</summary>
        public Gradient colorGradient
        {
            get => gradient.Copy();
            set => gradient = value != null ? value.Copy() : new Gradient();
        }

        /// <summary>Number of positions; growing adds zero positions, shrinking drops the last ones.</summary>
        public int positionCount
        {
            get => points.Length;
            set
            {
                var p = new Vector3[Math.Max(0, value)];
                Array.Copy(points, p, Math.Min(p.Length, points.Length));
                points = p;
            }
        }

        /// <summary>Sets one position.</summary>
        public void SetPosition(int index, Vector3 position)
        {
            var p = (Vector3[])points.Clone();
            p[index] = position;
            points = p;
        }

        /// <summary>Gets one position.</summary>
        public Vector3 GetPosition(int index) => points[index];

        /// <summary>Sets the first positions from an array (up to positionCount).</summary>
        public void SetPositions(Vector3[] positions)
        {
            var p = (Vector3[])points.Clone();
            Array.Copy(positions, p, Math.Min(p.Length, positions.Length));
            points = p;
        }

        /// <summary>Drops points closer than tolerance to the simplified line (Ramer–Douglas–Peucker).</summary>
        public void Simplify(float tolerance)
        {
            if (points.Length < 3)
            {
                return;
            }
            var keep = new bool[points.Length];
            keep[0] = keep[points.Length - 1] = true;
            var stack = new Stack<(int, int)>();
            stack.Push((0, points.Length - 1));
            while (stack.Count > 0)
            {
                var (a, b) = stack.Pop();
                int far = -1;
                float farDist = tolerance;
                for (int i = a + 1; i < b; i++)
                {
                    float d = DistanceToSegment(points[i], points[a], points[b]);
                    if (d > farDist)
                    {
                        farDist = d;
                        far = i;
                    }
                }
                if (far >= 0)
                {
                    keep[far] = true;
                    stack.Push((a, far));
                    stack.Push((far, b));
                }
            }
            var kept = new List<Vector3>();
            for (int i = 0; i < points.Length; i++)
            {
                if (keep[i])
                {
                    kept.Add(points[i]);
                }
            }
            points = kept.ToArray();
        }

        static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            float t = l > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / l) : 0f;
            return Vector3.Distance(p, a + ab * t);
        }
    }
}
