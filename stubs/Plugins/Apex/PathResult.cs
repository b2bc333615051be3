// Stand-in for Apex Path's PathResult and PathingStatus (Apex.PathFinding): the answer to a path request.
namespace Apex.PathFinding
{
    public enum PathingStatus
    {
        Queued,
        Executing,
        Complete,
        TimeSliceExpired,
        ObstructedTimeout,
        Repathing,
        WaitingForGraph,
        UndefinedError
    }

    public class PathResult
    {
        public PathResult(PathingStatus status, Path path, IPathRequest originalRequest)
        {
            this.status = status;
            this.path = path;
            this.originalRequest = originalRequest;
        }

        public PathingStatus status { get; }
        public Path path { get; }
        public IPathRequest originalRequest { get; }
    }
}
