using SydaVio.Core;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskLoadCreateRooms - загрузчика игровых ресурсов.
    /*!
        Создает мир, если мир уже ранее был построен, то он перестраивается навигация по комнаетам.
    */
    public class TaskLoadCreateRooms : BaseLoaderTask
    {
        public override int Tick()
        {
            // With saved world data, the world is restored from the current world directory
            // instead of generated, and CreatePlaces is not called. Arrow nav points are rebuilt
            // in both cases.
            if (GameController.instance.worldSaveData.worldData != null)
            {
                GameController.instance.worldFacade.Load(GameController.instance.GetCurrentWorldDirectory(), GameController.instance.worldSaveData.worldData);
                GameController.instance.worldFacade.CreateArrowNavPoints();
            }
            else
            {
                GameController.instance.worldFacade.CreateRooms();
                GameController.instance.worldFacade.CreatePlaces();
                GameController.instance.worldFacade.CreateArrowNavPoints();
            }

            return 100;
        }
    }
}
