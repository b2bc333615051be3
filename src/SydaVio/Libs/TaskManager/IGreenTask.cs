/*
 * Contract for a task advanced by repeated Tick calls, each returning an int.
 */
namespace SydaVio.Libs.TaskManager
{
    public interface IGreenTask
    {
        int Tick();
    }
}
