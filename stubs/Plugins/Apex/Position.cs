// Stand-in for Apex Path's Position (Apex.WorldGeometry): a plain world position, a point of a path.
using Apex.Common;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public struct Position : IPositioned
    {
        public Position(Vector3 position)
        {
            this.position = position;
        }

        public Vector3 position { get; }
    }
}
