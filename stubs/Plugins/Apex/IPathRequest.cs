// Stand-in for Apex Path's IPathRequest and INeedPath (Apex.PathFinding): a path request and the one who gets its answer.
using UnityEngine;

namespace Apex.PathFinding
{
    public interface IPathRequest
    {
        Vector3 from { get; }
        Vector3 to { get; }
        INeedPath requester { get; }
    }

    public interface INeedPath
    {
        void ConsumePathResult(PathResult result);
    }
}
