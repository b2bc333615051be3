// Stand-in for the Voronoi library's Edge (Voronoi): the border between the cells of lSite and rSite (rSite null on
// the bounding box), from va to vb as seen from lSite.
namespace Voronoi
{
    public class Edge
    {
        public Point lSite;
        public Point rSite;
        public Point va;
        public Point vb;
        internal Cell lCell;
        internal Cell rCell;
    }
}
