// Stand-in for Apex Path's BasicPathRequest (Apex.PathFinding).
using Apex.Units;
using UnityEngine;

namespace Apex.PathFinding
{
    public class BasicPathRequest : IPathRequest
    {
        public Vector3 from { get; set; }
        public Vector3 to { get; set; }
        public INeedPath requester { get; set; }
        public UnitComponent requesterProperties { get; set; }
        public PathOptionsComponent pathFinderOptions { get; set; }
        public float boundSize { get; set; }
    }
}
