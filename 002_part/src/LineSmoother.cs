/*
 * Turns a polyline into a denser, smoother one. Each coordinate axis becomes its own
 * AnimationCurve keyed by point index, and the tangents are smoothed. The curves are then sampled
 * at fractional indices between neighbouring points. Every input point is kept as it is, and the
 * new samples are inserted between them.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineSmoother : MonoBehaviour
{
    public static Vector3[] SmoothLine(Vector3[] inputPoints, float segmentSize)
    {
        //Create curve
        AnimationCurve curveX = new AnimationCurve();
        AnimationCurve curveY = new AnimationCurve();
        AnimationCurve curveZ = new AnimationCurve();

        Keyframe[] frameX = new Keyframe[inputPoints.Length];
        Keyframe[] frameY = new Keyframe[inputPoints.Length];
        Keyframe[] frameZ = new Keyframe[inputPoints.Length];

        // A keyframe's time is its point's index, so curve time 2.5 lies halfway between
        // inputPoints[2] and inputPoints[3].
        for (int i = 0; i < inputPoints.Length; i++)
        {
            frameX[i] = new Keyframe(i, inputPoints[i].x);
            frameY[i] = new Keyframe(i, inputPoints[i].y);
            frameZ[i] = new Keyframe(i, inputPoints[i].z);
        }
        curveX.keys = frameX;
        curveY.keys = frameY;
        curveZ.keys = frameZ;

        for (int i = 0; i < inputPoints.Length; i++)
        {
            curveX.SmoothTangents(i, 0f);
            curveY.SmoothTangents(i, 0f);
            curveZ.SmoothTangents(i, 0f);
        }

        //Calcola posizioni
        List<Vector3> tempList = new List<Vector3>();
        for (int i = 0; i < inputPoints.Length; i++)
        {
            tempList.Add(inputPoints[i]);
            if (i + 1 < inputPoints.Length)
            {
                // Truncated count of segmentSize steps along the straight chord. For example, a
                // distance of 0.3 with segmentSize 0.06 gives 5, so j runs 1 to 4 and adds samples
                // at i+0.2, i+0.4, i+0.6 and i+0.8. A gap shorter than twice segmentSize gets no
                // extra points.
                int distanza = (int)(Vector3.Distance(inputPoints[i], inputPoints[i + 1])/ segmentSize);
                for (int j = 1; j < distanza; j++)
                {
                    float iParam = ((float)j / (float)distanza) + i;
                    Vector3 pos = new Vector3(curveX.Evaluate(iParam), curveY.Evaluate(iParam), curveZ.Evaluate(iParam));
                    tempList.Add(pos);
                }
            }
        }

        return tempList.ToArray();
    }
}
