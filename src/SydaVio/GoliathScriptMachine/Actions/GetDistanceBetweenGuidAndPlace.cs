/*
 * Script node that measures the distance from a world place to a GUID position, or to the player
 * when "guid" is empty. It rounds the result and stores it as a string in the global context.
 */
using SydaVio.Core;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class GetDistanceBetweenGuidAndPlace : QuestPackNode
    {
        public override void Do()
        {
            var guid = this.GetValueMeta("guid") as string;
            var place = this.GetValueMeta("place") as string;
            var variable = this.GetValueMeta("variable") as string;
            
            var worldPlace = GameController.Service<WorldPlaceManager>().GetWorldPlace(place);
            
            Vector3 position = GameController.instance.streamController.GetPositionByGUID(guid);
            if(string.IsNullOrEmpty(guid))
            {
                position = GameController.instance.playerEntity.transform.position;
            }
            
            // The place is a 2D point compared against X and Z, so place (10,0) and position
            // (13,7,4) give 5.
            this.parent_machine.globalContext[variable] = Mathf.RoundToInt(Vector2.Distance(worldPlace, new Vector2(position.x, position.z))).ToString();

        }
    }
}
