/*
 * A camp construction that opens the camp window on tab index 0 when interacted with. It destroys
 * itself when the player's building tool reports its number as removed. The number is persisted
 * through Save and Load. The tool reference is fetched in Start, so OnUpdate depends on Start
 * having run first.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Components;
using SydaVio.Components.Character;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.CampWindow;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Services;
using SydaVio.Components.Nature;

namespace SydaVio.Entities.Constructions
{
    public class CampEntity : ConstructionEntity
    {
        string craftCategory;

        //Номер объекта, на основе которых можно "сносить" игровые объекты
        public int number;

        BuildingTool building;

        public override void Awake()
        {
            base.Awake();

            gameObject.AddComponent<InteractReceiverComponent>();

            craftCategory = config.GetString("craftCategory", "");
        }

        public override void Start()
        {
            base.Start();
            // Takes the BuildingTool from the player's slot 0.
            building = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(0).GetComponent<BuildingTool>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Checked every update, and a true result destroys this entity through the factory.
            if (building.IsRemove(number, 0)) {
                EntityFactory.Destroy(this, false);
            }
        }

        public override void OnInteract()
        {
            base.OnInteract();
            GameController.Service<UIWindowServices>().GetWindow<UICampWindow>().SetActive(true);
            // Tab index 0, while WeaponMakerEntity selects tab 1 of the same window.
            GameController.Service<UIWindowServices>().GetWindow<UICampWindow>().GetControl<UICampTabWindow>().SelectTab(0);
        }

        public bool IsInteractable()
        {
            return true;
        }

        public string GetInteractLabel()
        {
            return config.GetString("interactLabel", "");
        }

        public override void Load(SpaceStorage storage)
        {
            base.Load(storage);
            // Defaults to 0 when the storage holds no saved number.
            number = storage.GetInt("number", 0);
        }

        public override void Save(SpaceStorage storage)
        {
            base.Save(storage);
            storage.SetInt("number", number);
        }
    }
}
