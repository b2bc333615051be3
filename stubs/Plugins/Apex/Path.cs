// Stand-in for Apex Path's Path (Apex.PathFinding): the points of a path, first to last.
using System.Collections.Generic;
using Apex.Common;

namespace Apex.PathFinding
{
    public class Path
    {
        private readonly List<IPositioned> points;

        public Path(IEnumerable<IPositioned> points)
        {
            this.points = new List<IPositioned>(points);
        }

        public int count { get { return points.Count; } }
        public IPositioned this[int index] { get { return points[index]; } }
    }
}
