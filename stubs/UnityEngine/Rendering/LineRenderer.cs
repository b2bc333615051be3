// Stand-in for Unity's LineRenderer (UnityEngine): the points it would draw.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public void SetVertexCount(int count) { Array.Resize(ref points, Math.Max(0, count)); }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < points.Length) points[index] = position; }
    }
}
