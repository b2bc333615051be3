using SydaVio.Core;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskLoadCreateTerrain - загрузчика игровых ресурсов.
    /*!
        Создает терайн, или же загружает его если ранее это уже происходило.
    */
    public class TaskLoadCreateTerrain : BaseLoaderTask
    {
        public override int Tick()
        {
            // Terrain is generated only when no world data was saved; otherwise it is loaded.
            if (GameController.instance.worldSaveData.worldData == null)
            {
                GameController.instance.worldFacade.CreateTerrain();
            }
            else
            {
                GameController.instance.worldFacade.LoadTerrain();
            }

            return 100;
        }
    }
}
