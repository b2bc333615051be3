using SydaVio.Core;
using SydaVio.Libs.TaskManager;
using Assets.Scripts.IngameMenu;


namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskReturnMenu - загрузчика игровых ресурсов.
    /*!
        Выгружает мир и возвращает в главное меню.
    */
    public class TaskReturnMenu : BaseLoaderTask
    {
        public override int Tick()
        {
            // The world is fully unloaded before the menu scene is requested.
            GameController.instance.FullUnload();
            Preloader.instance.LoadScene("mainmenu");
            return 100;
        }
    }
}
