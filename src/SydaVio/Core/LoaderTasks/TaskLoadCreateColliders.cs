/*
 * Loader step that does no work and reports completion on its first Tick by returning 100.
 */
using UnityEngine;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadCreateColliders : BaseLoaderTask
    {
        public override int Tick()
        {
			return 100;
        }
    }
}
