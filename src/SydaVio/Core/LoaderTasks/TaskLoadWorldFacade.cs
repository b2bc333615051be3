/*
 * Constructs a WorldFacade from the world XML. It creates the spatial hash map of game entities
 * from GameController's world facade size, with quadSize / 2 as the third argument (quadSize 64
 * gives 32). It also switches the main camera to orthographic transparency sorting.
 */
using UnityEngine;
using SydaVio.WorldGenerator;
using SydaVio.NewScattering;

namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadWorldFacade : BaseLoaderTask
    {
        public override int Tick()
        {
            var worldFacade = new WorldFacade(GameController.instance.worldLoadInfo.xml);

            GameController.instance.worldTree = new SpatialHashMap<GameEntity>(
                GameController.instance.worldFacade.worldSize, 
                GameController.instance.worldFacade.worldSize, 
                GameController.instance.worldFacade.worldConfig.quadSize / 2
            );
			
			Camera.main.transparencySortMode = TransparencySortMode.Orthographic;
			
			return 100;
        }
    }
}
