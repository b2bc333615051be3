// Stand-in for Apex Path's PathOptionsComponent (Apex.PathFinding): a unit's path request options.
using UnityEngine;

namespace Apex.PathFinding
{
    public class PathOptionsComponent : MonoBehaviour
    {
        public int pathingPriority;
    }
}
