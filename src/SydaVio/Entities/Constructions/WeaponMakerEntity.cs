/*
 * A building with a level that starts at 1, rises by one per BaseUpgrade and is saved and restored
 * under "level". Interaction opens the camp window on tab index 1.
 */
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Services;
using SydaVio.UI.UISystem.CampWindow;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Main.Components.Character.Interfaces;

namespace SydaVio.Entities.Constructions
{
    internal class WeaponMakerEntity : EnviromentEntity, ILevelInterface
    {
        /// <summary>
        /// Текущий уровень постройки
        /// </summary>
        private int level = 1;

        public void BaseUpgrade()
        {
            level++;
        }

        public override void OnInteract()
        {
            // Does not call base.OnInteract.
            GameController.Service<UIWindowServices>().GetWindow<UICampWindow>().SetActive(true);
            GameController.Service<UIWindowServices>().GetWindow<UICampWindow>().GetControl<UICampTabWindow>().SelectTab(1);
        }

        public int GetLevel()
        {
            return level;
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetInt("level", level);
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            // Defaults to 1 when no level is stored, matching the field's initial value.
            level = storage.GetInt("level", 1);
        }
    }
}
