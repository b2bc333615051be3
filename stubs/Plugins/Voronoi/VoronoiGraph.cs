// Stand-in for the Voronoi library's VoronoiGraph (Voronoi): the result of a computation, one cell per given site, in order.
using System.Collections.Generic;

namespace Voronoi
{
    public class VoronoiGraph
    {
        public List<Cell> cells = new List<Cell>();
    }
}
