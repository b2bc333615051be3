/*
 * Groups the scattering steps as subtasks of a BaseGroupTask, choosing them once, when the task is
 * built.
 */
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadScattering : BaseGroupTask
    {
        public TaskLoadScattering(bool isCreator)
        {
            // The generation chain runs only for a world with no saved world data and only when
            // isCreator is true. A loaded world gets just the collider task, which is always added
            // last.
            if(GameController.instance.worldSaveData.worldData == null && isCreator)
            {
                AddSubTask(new TaskLoadScatterPoints());
                AddSubTask(new TaskLoadScatterBackground());
                AddSubTask(new TaskLoadLinkPortals());
                AddSubTask(new TaskLoadRegisterTextures());
                AddSubTask(new TaskLoadDrawTextures());
                AddSubTask(new TaskLoadFinalizeScattering());
            }
            
            AddSubTask(new TaskLoadCreateColliders());
        }
        
        public override int Tick()
        {
			// Defers entirely to BaseGroupTask, which drives the subtasks.
			return base.Tick();
        }
    }
}
