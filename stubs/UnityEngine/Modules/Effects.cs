// Stand-in for Unity's ParticleSystem (stop state, host-queued collisions that drive
// OnParticleCollision), ParticleCollisionEvent, ParticlePhysicsExtensions, and UnityEngine.Video's VideoPlayer (state only; nothing is decoded).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One particle collision.</summary>
    public struct ParticleCollisionEvent
    {
        /// <summary>The collider hit.</summary>
        public Component colliderComponent;
    }

    /// <summary>A particle system: play state and collision events.</summary>
    public class ParticleSystem : Component
    {
        internal readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();
        bool playing = true;

        /// <summary>Stops emitting.</summary>
        public void Stop() => playing = false;

        /// <summary>True until stopped.</summary>
        public bool isPlaying => playing;

        /// <summary>Host API: particles hit 'other'; when it has a collider, sends OnParticleCollision(other) to this object's scripts.</summary>
        public void Collide(GameObject other)
        {
            var collider = other.GetComponent<Collider>();
            if (collider == null)
            {
                return; // particles pass through what has no collider
            }
            var e = new ParticleCollisionEvent { colliderComponent = collider };
            collisions[other] = new List<ParticleCollisionEvent> { e };
            gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
            collisions.Remove(other);
        }
    }

    /// <summary>Particle collision queries.</summary>
    public static class ParticlePhysicsExtensions
    {
        /// <summary>Copies the collision events with 'go' into the list; returns their count.</summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            if (!ps.collisions.TryGetValue(go, out List<ParticleCollisionEvent> list))
            {
                return 0;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (i < collisionEvents.Count)
                {
                    collisionEvents[i] = list[i];
                }
                else
                {
                    collisionEvents.Add(list[i]);
                }
            }
            return list.Count;
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Plays a video from a URL into a texture (state only).</summary>
    public class VideoPlayer : Behaviour
    {
        bool playing;

        /// <summary>Video URL.</summary>
        public string url { get; set; }
        /// <summary>Texture the video renders into.</summary>
        public RenderTexture targetTexture { get; set; }
        /// <summary>Whether the video is playing.</summary>
        public bool isPlaying => playing && isActiveAndEnabled;
        /// <summary>Starts playback.</summary>
        public void Play() => playing = true;
        /// <summary>Stops playback.</summary>
        public void Stop() => playing = false;

        void OnDisable() => playing = false;
    }
}
