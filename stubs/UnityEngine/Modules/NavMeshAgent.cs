// Stand-in for UnityEngine.AI.NavMeshAgent: moves in a straight line toward its destination at
// its speed each frame, stopping at stoppingDistance (no navigation mesh).
using UnityEngine;

namespace UnityEngine.AI
{
    /// <summary>An agent that walks straight toward its destination.</summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3 dest, next;
        bool hasDest, placed;

        /// <summary>Maximum speed (units per second).</summary>
        public float speed { get; set; } = 3.5f;
        /// <summary>Distance from the destination where the agent stops.</summary>
        public float stoppingDistance { get; set; }
        /// <summary>Agent radius.</summary>
        public float radius { get; set; } = 0.5f;
        /// <summary>Agent height.</summary>
        public float height { get; set; } = 2f;
        /// <summary>Whether the agent moves its transform.</summary>
        public bool updatePosition { get; set; } = true;
        /// <summary>Whether the agent turns its transform toward its motion.</summary>
        public bool updateRotation { get; set; } = true;
        /// <summary>Current velocity.</summary>
        public Vector3 velocity { get; set; }
        /// <summary>Velocity the agent wants (toward the destination at speed).</summary>
        public Vector3 desiredVelocity { get; private set; }

        /// <summary>Simulated position of the agent.</summary>
        public Vector3 nextPosition
        {
            get => placed ? next : transform.position;
            set
            {
                next = value;
                placed = true;
            }
        }

        /// <summary>Where the agent goes.</summary>
        public Vector3 destination
        {
            get => hasDest ? dest : nextPosition;
            set => SetDestination(value);
        }

        /// <summary>Distance left to the destination (0 without one).</summary>
        public float remainingDistance => hasDest ? Vector3.Distance(nextPosition, dest) : 0f;
        /// <summary>Next corner of the path: the destination itself.</summary>
        public Vector3 steeringTarget => hasDest ? dest : nextPosition;

        /// <summary>Sets the destination.</summary>
        public bool SetDestination(Vector3 target)
        {
            dest = target;
            hasDest = true;
            return true;
        }

        void Update()
        {
            if (!placed || updatePosition)
            {
                nextPosition = transform.position;
            }
            Vector3 to = hasDest ? dest - next : Vector3.zero;
            float left = to.magnitude - stoppingDistance;
            float dt = Time.deltaTime;
            if (left <= 1e-4f || dt <= 0f)
            {
                desiredVelocity = velocity = Vector3.zero;
                return;
            }
            Vector3 dir = to / to.magnitude;
            float step = Mathf.Min(speed * dt, left);
            desiredVelocity = dir * speed;
            velocity = dir * (step / dt);
            next += dir * step;
            if (updatePosition)
            {
                transform.position = next;
            }
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
