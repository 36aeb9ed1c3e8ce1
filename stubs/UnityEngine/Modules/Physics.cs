// Stand-in for Unity's physics module: Physics (raycasts against collider bounds, trigger
// messages from a bounds overlap check once per frame), RaycastHit, LayerMask, QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Whether queries hit trigger colliders.</summary>
    public enum QueryTriggerInteraction
    {
        /// <summary>Use Physics.queriesHitTriggers.</summary>
        UseGlobal,
        /// <summary>Ignore triggers.</summary>
        Ignore,
        /// <summary>Hit triggers.</summary>
        Collide,
    }

    /// <summary>Result of a raycast.</summary>
    public struct RaycastHit
    {
        /// <summary>World point hit.</summary>
        public Vector3 point;
        /// <summary>Surface normal at the point.</summary>
        public Vector3 normal;
        /// <summary>Distance from the ray origin.</summary>
        public float distance;
        /// <summary>The collider hit.</summary>
        public Collider collider;
    }

    /// <summary>Physics queries and the per-frame trigger check.</summary>
    public static class Physics
    {
        /// <summary>Layers hit by default (all but "Ignore Raycast").</summary>
        public const int DefaultRaycastLayers = ~4;
        /// <summary>Gravity acceleration.</summary>
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>Whether queries hit triggers by default.</summary>
        public static bool queriesHitTriggers = true;

        // Overlapping trigger pairs by instance ids (lower id first).
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        static Physics()
        {
            Engine.ResetHooks += () =>
            {
                touching.Clear();
                gravity = new Vector3(0f, -9.81f, 0f);
            };
        }

        /// <summary>Casts a ray; true when a collider is hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Casts a ray and returns the nearest hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Casts a ray and returns the nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Nearest hit of the ray on the bounds of the live colliders; a collider the ray starts inside is not hit.
        static bool Cast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hit = default;
            if (ray.direction.sqrMagnitude < 1e-12f)
            {
                return false;
            }
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            float best = float.PositiveInfinity;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers))
                {
                    continue;
                }
                Bounds b = c.bounds;
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance || d >= best)
                {
                    continue;
                }
                best = d;
                Vector3 p = ray.GetPoint(d);
                hit = new RaycastHit { point = p, distance = d, collider = c, normal = FaceNormal(b, p) };
            }
            return hit.collider != null;
        }

        // Outward normal of the box face nearest to a point on its surface.
        internal static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            Vector3 lo = b.min, hi = b.max, n = Vector3.zero;
            float bestGap = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float gLo = Math.Abs(p[i] - lo[i]), gHi = Math.Abs(hi[i] - p[i]);
                if (gLo < bestGap)
                {
                    bestGap = gLo;
                    n = Vector3.zero;
                    n[i] = -1f;
                }
                if (gHi < bestGap)
                {
                    bestGap = gHi;
                    n = Vector3.zero;
                    n[i] = 1f;
                }
            }
            return n;
        }

        // Colliders that take part: enabled, alive and active in a scene.
        internal static List<Collider> Live() => new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c.enabled);

        /// <summary>One physics step (called by the frame loop): sends OnTriggerEnter/OnTriggerExit from bounds overlaps.</summary>
        internal static void Step()
        {
            List<Collider> live = Live();
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !(a.IsBody || b.IsBody))
                    {
                        continue;
                    }
                    if (a.bounds.Intersects(b.bounds))
                    {
                        if (a.GetInstanceID() > b.GetInstanceID())
                        {
                            (a, b) = (b, a);
                        }
                        now[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                    }
                }
            }
            var before = touching;
            touching = now;
            foreach (var p in before)
            {
                if (!now.ContainsKey(p.Key))
                {
                    Send(p.Value.Item1, p.Value.Item2, "OnTriggerExit");
                }
            }
            foreach (var p in now)
            {
                if (!before.ContainsKey(p.Key))
                {
                    Send(p.Value.Item1, p.Value.Item2, "OnTriggerEnter");
                }
            }
        }

        // Sends to each side that is still alive and active; the other side is the argument.
        static void Send(Collider a, Collider b, string message)
        {
            if (!a.destroyed && a.gameObject.activeApplied)
            {
                a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            }
            if (!b.destroyed && b.gameObject.activeApplied)
            {
                b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>A set of layers as a bit mask.</summary>
    public struct LayerMask
    {
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Interaction", "Drawboard", "IgnoreRender" };
            Array.Copy(builtIn, names, builtIn.Length);
        }

        /// <summary>The bit mask.</summary>
        public int value;

        /// <summary>Mask to int.</summary>
        public static implicit operator int(LayerMask mask) => mask.value;
        /// <summary>Int to mask.</summary>
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>Layer index of a name, -1 when unknown.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        /// <summary>Mask of the named layers (host API, for serialized masks).</summary>
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    m |= 1 << l;
                }
            }
            return m;
        }
    }
}
