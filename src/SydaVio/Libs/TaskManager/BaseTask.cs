namespace SydaVio.Libs.TaskManager
{
    /// <summary>
    /// The base task is done on its first tick.
    /// </summary>
    public class BaseTask : IGreenTask
    {
        // One step of the task: its progress 0..100, 100 when it is done.
        public virtual int Tick()
        {
            return 100;
        }
    }
}
