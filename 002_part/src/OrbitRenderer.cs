/*
 * Samples an orbit into a closed loop on a LineRenderer, flattened onto the XZ plane.
 */
using System;
using UnityEngine;

[Serializable]
public class OrbitRenderer
{
    private readonly int segments = 100;

    public void CalculateEllipse(SolarObject orbit, LineRenderer lr)
    {
        var points = new Vector3[segments + 1];

        for (int i = 0; i < segments; i++)
        {
            var evaluate = orbit.Evaluate((float)i / segments);
            points[i] = new Vector3(evaluate.x, 0, evaluate.z);
        }

        // The extra slot closes the loop: with 100 segments, t = 0 to 0.99 fill indices 0–99 and
        // index 100 repeats index 0.
        points[segments] = points[0];

        lr.positionCount = segments + 1;
        lr.SetPositions(points);
    }
}
