/*
 * Script node that measures the ground distance between two GUID positions, using the player when
 * "guid_1" is empty. It rounds the result and stores it in the global context variable named by
 * "variable".
 */
using SydaVio.Core;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class GetDistanceBetweenGuidAndGuid : QuestPackNode
    {
        public override void Do()
        {
            var guid1 = this.GetValueMeta("guid_1") as string;
            var guid2 = this.GetValueMeta("guid_2") as string;
            var variable = this.GetValueMeta("variable") as string;
            
            Vector3 position1;
            if(!string.IsNullOrEmpty(guid1))
            {
                position1 = GameController.instance.streamController.GetPositionByGUID(guid1);
            } else
            {
                 position1 = GameController.instance.playerEntity.cachedTransform.position;
            }
            
            var position2 = GameController.instance.streamController.GetPositionByGUID(guid2);
            
            
            // Y is dropped, so only the X–Z distance counts; for example, (0,5,0) and (3,0,4) give
            // 5, stored as the string "5".
            this.parent_machine.globalContext[variable] = Mathf.RoundToInt(Vector2.Distance(new Vector2(position1.x, position1.z), new Vector2(position2.x, position2.z))).ToString();

        }
    }
}
