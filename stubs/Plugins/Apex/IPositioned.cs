// Stand-in for Apex Path's IPositioned (Apex.Common): anything with a world position (cells, path points).
using UnityEngine;

namespace Apex.Common
{
    public interface IPositioned
    {
        Vector3 position { get; }
    }
}
