// Stand-in for the Voronoi library's Point (Voronoi, a C# port of a Fortune Voronoi library): a site or a cell vertex.
namespace Voronoi
{
    public class Point
    {
        public float x;
        public float y;
        public float z;

        public Point(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
