using System;
using UnityEngine;

/// <summary>
/// An orbit ellipse on the XZ plane, around the origin.
/// </summary>
[Serializable]
public class SolarObject
{
    public float xAxis = 5f;
    public float zAxis = 3f;

    /// <summary>
    /// Point on the ellipse at t, where 0..1 goes once around it.
    /// </summary>
    public Vector3 Evaluate(float t)
    {
        float angle = t * 2f * Mathf.PI;
        return new Vector3(Mathf.Sin(angle) * xAxis, 0f, Mathf.Cos(angle) * zAxis);
    }
}
