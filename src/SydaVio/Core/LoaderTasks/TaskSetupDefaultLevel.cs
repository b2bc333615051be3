/*
 * Sets the world's default level, finishing in one Tick.
 */
namespace SydaVio.Core.LoaderTasks
{
    public class TaskSetupDefaultLevel : BaseLoaderTask
    {
        public override int Tick()
        {
            if(GameController.instance.worldSaveData.worldData != null)
            {
                // A save restores the level stored under defaultLevel.
                GameController.instance.worldFacade.defaultLevel = (int)GameController.instance.worldSaveData.worldData["defaultLevel"];
            }
            else
            {
                // A new world uses the config's levelOffset plus the player's current level, so an
                // offset of 2 and level 5 give 7. playerEntity must already exist.
                GameController.instance.worldFacade.defaultLevel = GameController.instance.worldFacade.worldConfig.levelOffset + GameController.instance.playerEntity.levelManager.GetLevel();
            }
	
            return 100;
        }
    }
}
