// Stand-in for the Unity Particle Pack sample's ExtinguishableFire.
using UnityEngine;

/// <summary>A fire that goes out when hit by an extinguisher's particles.</summary>
public class ExtinguishableFire : MonoBehaviour
{
    /// <summary>True once extinguished.</summary>
    public bool isExtinguished { get; private set; }

    /// <summary>Stops the fire's particle systems, once.</summary>
    public void Extinguish()
    {
        if (isExtinguished)
        {
            return;
        }
        isExtinguished = true;
        foreach (var particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Stop();
        }
    }
}
