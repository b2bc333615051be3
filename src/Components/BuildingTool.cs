using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components
{
    // The hero's camp building: puts a camp in front of the hero and numbers each camp of a kind, so that the
    // camps built before the newest `campLimit` ones take themselves down (CampEntity/CampFireEntity.IsRemove).
    // Hero config: campEntity (entity to build, default "CampFireEntity"), campLimit (default 1), campDistance.
    public class BuildingTool : BaseComponent
    {
        private Dictionary<int, int> built = new Dictionary<int, int>();

        public void TryBuild()
        {
            Transform hero = Entity.transform;
            Vector3 position = hero.position + hero.forward * Entity.config.GetFloat("campDistance", 2f);
            position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z);
            int number = GetCount(0) + 1;
            if (EntityFactory.CreateInWorld(Entity.config.GetString("campEntity", "CampFireEntity"), position, new Hashtable { { "number", number } }) != null)
            {
                built[0] = number;
            }
        }

        // Whether camp `number` of kind `type` is older than the newest ones kept; unnumbered camps (0) stay.
        public bool IsRemove(int number, int type)
        {
            return number > 0 && number <= GetCount(type) - Entity.config.GetInt("campLimit", 1);
        }

        private int GetCount(int type)
        {
            int count;
            return built.TryGetValue(type, out count) ? count : 0;
        }

        public override void OnSave(SpaceStorage storage)
        {
            base.OnSave(storage);
            storage.SetObject("buildingToolCounts", built);
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            built = storage.GetObject("buildingToolCounts") as Dictionary<int, int> ?? new Dictionary<int, int>();
        }
    }
}
