/*
 * Loader task contract: Process returns a bool, and IsOpposite compares this task with another
 * task.
 */
namespace SydaVio.Zentevel.WorldStream.Loader
{
    public interface ISpaceLoaderTask
    {
        bool Process();

        bool IsOpposite(ISpaceLoaderTask task);
    }
}
