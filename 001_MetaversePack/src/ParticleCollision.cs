/*
 * Puts out fires hit by this object's particles: on each collision it calls Extinguish on any
 * ExtinguishableFire on the struck colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollision : MonoBehaviour {
    ParticleSystem m_ParticleSystem;
    List<ParticleCollisionEvent> m_CollisionEvents = new List<ParticleCollisionEvent>();

    void Start()
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    void OnParticleCollision(GameObject other)
    {
        // Fills the reused list and returns how many entries are valid.
        int safeLength = m_ParticleSystem.GetCollisionEvents(other, m_CollisionEvents);
        for (int i = 0; i < safeLength; i++)
        {
            var fire = m_CollisionEvents[i].colliderComponent.GetComponent<ExtinguishableFire>();
            if (fire != null)
            {
                fire.Extinguish();
            }
        }

    }
}
