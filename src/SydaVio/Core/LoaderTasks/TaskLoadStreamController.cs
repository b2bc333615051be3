/*
 * Creates the StreamController that streams world chunks with a radius of 4, and restores its
 * state from saved world data when present. It then installs the two callbacks that turn stored
 * records into live entities and back. Storages registered by TaskLoadFinalizeScattering pass
 * through the load callback.
 */
using UnityEngine;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Zentevel.WorldStream.Grid;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadStreamController : BaseLoaderTask
    {
        public override int Tick()
        {
            GameController.instance.streamController = new GameObject("StreamController").AddComponent<StreamController>();
            GameController.instance.streamController.streamRadius = 4;

            if (GameController.instance.worldSaveData.worldData != null)
            {
                GameController.instance.streamController.Load(GameController.instance.worldSaveData.worldData);
            }

            // Only storages flagged isLua are rebuilt through EntityFactory. Others yield null. A
            // failed rebuild also yields null, after logging a warning.
            GameController.instance.streamController.RegisterLoadCallback(
                delegate(ISpaceStorage storage, SpaceChunk chunk)
                {
                    if ((storage as SpaceStorage).GetBool("isLua", false))
                    {
                        BaseEntity entity = EntityFactory.LoadFromStorage(storage as SpaceStorage, chunk);
						
                        if(entity != null)
						{
							return entity.gameObject;
						}
						
                        Debug.LogWarning("gameFacadeInstance.worldController.RegisterLoadCallback:LoadFromStorage return null");
                    }
                    return null;
                }
            );

            // Every saved object must carry a BaseEntity. The entity writes its own fields first,
            // and type is then set from its eType.
            GameController.instance.streamController.RegisterSaveCallback(
                delegate (GameObject gameObject) {
                    BaseEntity entity = gameObject.GetComponent<BaseEntity>();
                    SpaceStorage storage = new SpaceStorage();

                    entity.Save(storage);

                    storage.SetString("type", entity.eType);
                    
                    return storage;
                }
            );
	
            return 100;
        }
    }
}
