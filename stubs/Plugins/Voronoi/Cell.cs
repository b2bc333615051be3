// Stand-in for the Voronoi library's Cell (Voronoi): the region of one site, its half-edges in order around it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voronoi
{
    public class Cell
    {
        public Point site;
        public List<HalfEdge> halfEdges = new List<HalfEdge>();
        public object customData;
        internal readonly int id;

        internal Cell(Point site, int id)
        {
            this.site = site;
            this.id = id;
        }

        // Bounds on the XZ plane: the diagram's y is the world's z.
        public Bounds GetBounds()
        {
            if (halfEdges.Count == 0) return new Bounds(new Vector3(site.x, 0f, site.y), Vector3.zero);
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (HalfEdge h in halfEdges)
            {
                Point p = h.GetStartPoint();
                x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
                x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
            }
            return new Bounds(new Vector3((x0 + x1) / 2f, 0f, (y0 + y1) / 2f), new Vector3(x1 - x0, 0f, y1 - y0));
        }

        // 1 inside, 0 on the border, -1 outside.
        public int PointIntersection(float x, float y)
        {
            if (halfEdges.Count == 0) return -1;
            foreach (HalfEdge h in halfEdges)
            {
                Point p0 = h.GetStartPoint(), p1 = h.GetEndPoint();
                float r = (y - p0.y) * (p1.x - p0.x) - (x - p0.x) * (p1.y - p0.y);
                if (r == 0f) return 0;
                if (r > 0f) return -1;
            }
            return 1;
        }

        public List<int> GetNeighborIds()
        {
            List<int> ids = new List<int>();
            foreach (HalfEdge h in halfEdges)
            {
                Cell other = h.edge.lCell == this ? h.edge.rCell : h.edge.lCell;
                if (other != null && !ids.Contains(other.id)) ids.Add(other.id);
            }
            return ids;
        }

        // The distance from the site to its farthest vertex.
        public float GetRadius()
        {
            float r = 0f;
            foreach (HalfEdge h in halfEdges)
            {
                Point p = h.GetStartPoint();
                r = Math.Max(r, (float)Math.Sqrt((p.x - site.x) * (p.x - site.x) + (p.y - site.y) * (p.y - site.y)));
            }
            return r;
        }

        // The area.
        public float GetSquare()
        {
            float a = 0f;
            foreach (HalfEdge h in halfEdges)
            {
                Point p0 = h.GetStartPoint(), p1 = h.GetEndPoint();
                a += p0.x * p1.y - p1.x * p0.y;
            }
            return Math.Abs(a) / 2f;
        }
    }
}
