// Stand-in for the Voronoi library's FortuneVoronoi (Voronoi). It computes the real diagram another way: each site's
// cell is the bounding box clipped by the half-planes nearer to it than to each other site (nearest sites first,
// stopping when no farther site can reach the cell). Cells keep the order of the sites; a site that repeats an
// earlier one, or is not a number, gets an empty cell. Neighbours share their Edge objects and vertices.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voronoi
{
    public class FortuneVoronoi
    {
        private const double Eps = 1e-3;

        private struct V
        {
            public double x, y;
            public int nb;

            public V(double x, double y, int nb)
            {
                this.x = x;
                this.y = y;
                this.nb = nb;
            }
        }

        // bbox: min.x..max.x by min.z..max.z (the diagram's y is the world's z).
        public VoronoiGraph Compute(List<Point> sites, Bounds bbox)
        {
            VoronoiGraph graph = new VoronoiGraph();
            int n = sites.Count;
            List<int> valid = new List<int>();
            HashSet<(float, float)> seen = new HashSet<(float, float)>();
            for (int i = 0; i < n; i++)
            {
                graph.cells.Add(new Cell(sites[i], i));
                if (float.IsFinite(sites[i].x + sites[i].y) && seen.Add((sites[i].x, sites[i].y))) valid.Add(i);
            }
            Dictionary<long, List<Point>> vertices = new Dictionary<long, List<Point>>();
            Dictionary<long, Edge> shared = new Dictionary<long, Edge>();
            foreach (int i in valid)
            {
                List<V> poly = CellPolygon(sites, valid, i, bbox);
                if (poly == null) continue;
                Cell cell = graph.cells[i];
                Point[] p = new Point[poly.Count];
                for (int k = 0; k < p.Length; k++) p[k] = Vertex(vertices, poly[k].x, poly[k].y);
                // The polygon runs counter-clockwise; the half-edges go clockwise.
                for (int k = p.Length - 1; k >= 0; k--)
                {
                    Point start = p[(k + 1) % p.Length], end = p[k];
                    if (start == end) continue;
                    int nb = poly[k].nb;
                    long key = nb < 0 ? -1 : (long)Math.Min(i, nb) * n + Math.Max(i, nb);
                    if (nb < 0 || !shared.TryGetValue(key, out Edge e) || e.lCell == cell)
                    {
                        e = new Edge { lSite = cell.site, va = start, vb = end, lCell = cell };
                        if (nb >= 0)
                        {
                            e.rSite = sites[nb];
                            e.rCell = graph.cells[nb];
                            shared[key] = e;
                        }
                    }
                    cell.halfEdges.Add(new HalfEdge(e, cell.site));
                }
            }
            return graph;
        }

        private static List<V> CellPolygon(List<Point> sites, List<int> valid, int i, Bounds bbox)
        {
            double sx = sites[i].x, sy = sites[i].y;
            double x0 = bbox.min.x, x1 = bbox.max.x, y0 = bbox.min.z, y1 = bbox.max.z;
            List<V> poly = new List<V> { new V(x0, y0, -1), new V(x1, y0, -1), new V(x1, y1, -1), new V(x0, y1, -1) };
            int[] others = valid.ToArray();
            double[] dist = new double[others.Length];
            for (int k = 0; k < others.Length; k++) dist[k] = D2(sites[others[k]], sx, sy);
            Array.Sort(dist, others);
            for (int k = 1; k < others.Length; k++)
            {
                int j = others[k];
                double d2 = dist[k];
                double far = 0;
                foreach (V v in poly) far = Math.Max(far, (v.x - sx) * (v.x - sx) + (v.y - sy) * (v.y - sy));
                if (d2 > 4 * far) break;
                poly = Clip(poly, sx, sy, sites[j].x, sites[j].y, j);
                if (poly.Count < 3) return null;
            }
            return poly;
        }

        private static double D2(Point p, double x, double y)
        {
            return (p.x - x) * (p.x - x) + (p.y - y) * (p.y - y);
        }

        // Keeps the part of the polygon nearer to (sx, sy) than to (tx, ty); the cut gets the label j.
        private static List<V> Clip(List<V> poly, double sx, double sy, double tx, double ty, int j)
        {
            double mx = (sx + tx) / 2, my = (sy + ty) / 2, dx = tx - sx, dy = ty - sy;
            List<V> res = new List<V>(poly.Count + 1);
            for (int k = 0; k < poly.Count; k++)
            {
                V a = poly[k], b = poly[(k + 1) % poly.Count];
                double fa = (a.x - mx) * dx + (a.y - my) * dy, fb = (b.x - mx) * dx + (b.y - my) * dy;
                if (fa <= 0)
                {
                    res.Add(a);
                    if (fb > 0) res.Add(Cut(a, b, fa, fb, j));
                }
                else if (fb <= 0)
                {
                    res.Add(Cut(a, b, fa, fb, a.nb));
                }
            }
            return res;
        }

        private static V Cut(V a, V b, double fa, double fb, int nb)
        {
            double t = fa / (fa - fb);
            return new V(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), nb);
        }

        // One Point for all vertices within Eps of each other, so that neighbouring cells share them.
        private static Point Vertex(Dictionary<long, List<Point>> vertices, double x, double y)
        {
            long cx = (long)Math.Floor(x / Eps), cy = (long)Math.Floor(y / Eps);
            for (long i = cx - 1; i <= cx + 1; i++)
            {
                for (long k = cy - 1; k <= cy + 1; k++)
                {
                    if (!vertices.TryGetValue(i * 73856093L ^ k * 19349663L, out List<Point> bucket)) continue;
                    foreach (Point p in bucket)
                    {
                        if (Math.Abs(p.x - x) <= Eps && Math.Abs(p.y - y) <= Eps) return p;
                    }
                }
            }
            long key = cx * 73856093L ^ cy * 19349663L;
            if (!vertices.TryGetValue(key, out List<Point> own)) vertices[key] = own = new List<Point>();
            Point np = new Point((float)x, (float)y, 0f);
            own.Add(np);
            return np;
        }
    }
}
