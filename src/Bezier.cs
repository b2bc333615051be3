/*
 * Evaluates the curve in Bernstein form and computes an approximate length once, in the
 * constructor.
 */
using UnityEngine;

// A cubic Bezier curve through four control points.
public class Bezier
{
    private const int LengthSteps = 20;

    private readonly Vector3 p0;
    private readonly Vector3 p1;
    private readonly Vector3 p2;
    private readonly Vector3 p3;
    private readonly float distance;

    public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        this.p0 = p0;
        this.p1 = p1;
        this.p2 = p2;
        this.p3 = p3;

        // The length is the sum of the chords between 21 evenly spaced points (t = 0, 0.05, ...,
        // 1), so it never exceeds the true arc length.
        Vector3 previous = p0;
        for (int i = 1; i <= LengthSteps; i++)
        {
            Vector3 point = GetPointAtTime((float)i / LengthSteps);
            distance += Vector3.Distance(previous, point);
            previous = point;
        }
    }

    public Vector3 GetPointAtTime(float t)
    {
        // Times outside 0..1 clamp to the end points; t = 0.5 gives (p0 + 3p1 + 3p2 + p3) / 8.
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
    }

    public float GetDistance()
    {
        return distance;
    }
}
