// Stand-in for the Voronoi library's HalfEdge (Voronoi): an edge as one cell walks it (clockwise, x right and y up).
namespace Voronoi
{
    public class HalfEdge
    {
        public Point site;
        public Edge edge;

        public HalfEdge(Edge edge, Point site)
        {
            this.edge = edge;
            this.site = site;
        }

        public Point GetStartPoint()
        {
            return edge.lSite == site ? edge.va : edge.vb;
        }

        public Point GetEndPoint()
        {
            return edge.lSite == site ? edge.vb : edge.va;
        }
    }
}
