// Stand-in for Apex Path's GameServices and path service (Apex.Services): a request is answered at once, through the
// requester's ConsumePathResult, with the straight path from its start to its end.
using Apex.Common;
using Apex.PathFinding;
using Apex.WorldGeometry;

namespace Apex.Services
{
    public static class GameServices
    {
        public static readonly PathService pathService = new PathService();
    }

    public class PathService
    {
        public void QueueRequest(IPathRequest request, int priority = 0)
        {
            Path path = new Path(new IPositioned[] { new Position(request.from), new Position(request.to) });
            request.requester?.ConsumePathResult(new PathResult(PathingStatus.Complete, path, request));
        }
    }
}
