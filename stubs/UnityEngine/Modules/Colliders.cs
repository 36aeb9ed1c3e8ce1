// Stand-in for Unity's Collider, BoxCollider, CharacterController, ControllerColliderHit and
// CollisionFlags: world bounds from the transform, plain vertical ground/ceiling checks.
using System;

namespace UnityEngine
{
    /// <summary>Base of colliders: world bounds, trigger flag, enabled flag.</summary>
    public class Collider : Component
    {
        /// <summary>Whether this collider only reports overlaps.</summary>
        public bool isTrigger { get; set; }

        /// <summary>Whether the collider takes part in physics.</summary>
        public bool enabled { get; set; } = true;

        /// <summary>World-space axis-aligned bounds.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A side that makes trigger pairs report (a character controller here).
        internal virtual bool IsBody => false;

        // World AABB of a local box (centre, size) under the transform.
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            Vector3 e = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            Quaternion r = transform.rotation;
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            Vector3 we = new Vector3(
                Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
                Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
                Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
            return new Bounds(transform.TransformPoint(center), we * 2f);
        }
    }

    /// <summary>A box collider (local centre and size).</summary>
    public class BoxCollider : Collider
    {
        /// <summary>Centre in local space.</summary>
        public Vector3 center { get; set; } = Vector3.zero;

        /// <summary>Size in local space.</summary>
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>World-space bounds of the box.</summary>
        public override Bounds bounds => WorldBox(center, size);
    }

    /// <summary>Which sides were touched during a move.</summary>
    [Flags]
    public enum CollisionFlags
    {
        /// <summary>Nothing touched.</summary>
        None = 0,
        /// <summary>Touched a side.</summary>
        Sides = 1,
        /// <summary>Touched a ceiling.</summary>
        Above = 2,
        /// <summary>Touched the ground.</summary>
        Below = 4,
    }

    /// <summary>What a CharacterController touched during Move.</summary>
    public class ControllerColliderHit
    {
        /// <summary>The controller that moved.</summary>
        public CharacterController controller { get; internal set; }
        /// <summary>The collider touched.</summary>
        public Collider collider { get; internal set; }
        /// <summary>Point of contact.</summary>
        public Vector3 point { get; internal set; }
        /// <summary>Normal of the touched surface.</summary>
        public Vector3 normal { get; internal set; }
        /// <summary>Direction of the move.</summary>
        public Vector3 moveDirection { get; internal set; }
        /// <summary>Length of the move.</summary>
        public float moveLength { get; internal set; }
    }

    /// <summary>A capsule that moves by Move, stands on the tops of solid colliders below it.</summary>
    public class CharacterController : Collider
    {
        /// <summary>Centre in local space.</summary>
        public Vector3 center { get; set; } = Vector3.zero;
        /// <summary>Capsule height.</summary>
        public float height { get; set; } = 2f;
        /// <summary>Capsule radius.</summary>
        public float radius { get; set; } = 0.5f;
        /// <summary>Highest step climbed without jumping.</summary>
        public float stepOffset { get; set; } = 0.3f;
        /// <summary>Whether the last move ended on the ground.</summary>
        public bool isGrounded { get; private set; }

        internal override bool IsBody => true;

        /// <summary>World-space bounds of the capsule (rotation ignored: it stays upright).</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
                float h = Math.Max(height * Math.Abs(s.y), 2f * r);
                return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
            }
        }

        /// <summary>Moves by motion: horizontally freely, vertically stopped by solid tops below and bottoms above.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            Bounds b = bounds;
            Vector3 flat = new Vector3(motion.x, 0f, motion.z);
            b.center += flat;
            float dy = motion.y;
            CollisionFlags flags = CollisionFlags.None;
            Collider touched = null;
            float bottom = b.min.y, top = b.max.y;
            foreach (Collider c in Physics.Live())
            {
                if (c.isTrigger || c == this || IsOwn(c))
                {
                    continue;
                }
                Bounds o = c.bounds;
                if (o.min.x >= b.max.x || o.max.x <= b.min.x || o.min.z >= b.max.z || o.max.z <= b.min.z)
                {
                    continue;
                }
                if (dy <= 0f && o.max.y <= bottom + stepOffset && o.max.y >= bottom + dy - 1e-4f)
                {
                    // Ground: the top of c, within reach of this move (or one step up).
                    if ((flags & CollisionFlags.Below) == 0 || o.max.y - bottom > dy)
                    {
                        dy = o.max.y - bottom;
                        touched = c;
                    }
                    flags |= CollisionFlags.Below;
                }
                else if (dy > 0f && o.min.y >= top - 1e-4f && o.min.y <= top + dy)
                {
                    // Ceiling: the bottom of c stops the rise.
                    dy = Math.Max(0f, o.min.y - top);
                    touched = c;
                    flags = CollisionFlags.Above;
                }
            }
            transform.position = start + flat + new Vector3(0f, dy, 0f);
            isGrounded = (flags & CollisionFlags.Below) != 0;
            if (touched != null && motion.sqrMagnitude > 0f)
            {
                Bounds nb = bounds;
                bool below = (flags & CollisionFlags.Below) != 0;
                var hit = new ControllerColliderHit
                {
                    controller = this,
                    collider = touched,
                    point = new Vector3(nb.center.x, below ? nb.min.y : nb.max.y, nb.center.z),
                    normal = below ? Vector3.up : Vector3.down,
                    moveDirection = motion.normalized,
                    moveLength = motion.magnitude,
                };
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return flags;
        }

        // Colliders of this object's own hierarchy never block it.
        bool IsOwn(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
