using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс TaskCreateGod - загрузчика игровых ресурсов.
    /*!
        Создает сущность GodEntity.
    */
    public class TaskCreateGod : BaseLoaderTask
    {
        public override int Tick()
        {
            // The 'as' cast stores null instead of throwing if the created entity is not a
            // GameEntity.
            GameController.instance.god = EntityFactory.Create("GodEntity", Vector3.zero, false) as GameEntity;
            return 100;
        }
    }
}
