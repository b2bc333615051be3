using SydaVio.Main.Profile;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
    //! Класс TaskLoadHashes - загрузчика игровых ресурсов.
    /*!
        Загрузка определений миров.
    */
    public class TaskLoadHashes : BaseLoaderTask
    {
        public override int Tick()
        {
            // All world definitions load within a single tick, so this task always reports
            // completion.
            WorldDefinitionManager.Load();
            return 100;
        }
    }
}
