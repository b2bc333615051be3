using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.Components
{
    // The hero's camp building: puts a camp fire 2 m in front of the hero and numbers each camp of a kind, so that the
    // camps built before the newest one take themselves down (CampEntity/CampFireEntity.IsRemove).
    public class BuildingTool : BaseComponent
    {
        private Dictionary<int, int> built = new Dictionary<int, int>();

        public void TryBuild()
        {
            Transform hero = Entity.transform;
            Vector3 position = hero.position + hero.forward * 2f;
            position.y = GameController.instance.worldFacade.GetHeight(position.x, position.z);
            // Kind 0 is the camp fire. Numbers start at 1 and each build takes the last number
            // plus one.
            int number = GetCount(0) + 1;
            if (EntityFactory.CreateInWorld("CampFireEntity", position, new Hashtable { { "number", number } }) != null)
            {
                // The counter only moves when the camp was created, so a failed build never marks
                // the current newest camp as old.
                built[0] = number;
            }
        }

        // Whether camp `number` of kind `type` is older than the newest one; unnumbered camps (0) stay.
        public bool IsRemove(int number, int type)
        {
            // For example, with newest number 3, camps 1 and 2 are removed and camp 3 stays.
            return number > 0 && number < GetCount(type);
        }

        private int GetCount(int type)
        {
            int count;
            return built.TryGetValue(type, out count) ? count : 0;
        }
    }
}
