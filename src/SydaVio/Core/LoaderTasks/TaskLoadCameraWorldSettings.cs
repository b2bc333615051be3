using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskLoadCameraWorldSettings - загрузчика игровых ресурсов.
    /*!
        Устанавливает черный фон камеры для подземелий.
    */
    public class TaskLoadCameraWorldSettings : BaseLoaderTask
    {
        public override int Tick()
        {
            // Only dungeon worlds change the camera; other world types keep its existing
            // background and clear flags.
            if (GameController.instance.worldFacade.worldConfig.worldType == WorldGenerator.Containers.WorldConfig.eWorldType.WORLD_TYPE_DUNGEON)
            {
                Camera.main.backgroundColor = Color.black;
                // A solid-color clear is needed for the black background to be drawn.
                Camera.main.clearFlags = CameraClearFlags.SolidColor;
            }

            return 100;
        }
    }
}
