/*
 * Script node that removes a tag from a relationship type on the RelationshipComponent of the
 * loaded object named by "guid".
 */
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class RemoveTypeFromRelationshipByGuidAction : QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string tag = this.GetValueMeta("tag") as string;
            string type = this.GetValueMeta("type") as string;
            
            
            GameObject targetObject = GameController.instance.streamController.GetObjectByGUID(guid);
            // Unlike the add action, only loaded objects are handled; the stored "remoteTagTypes"
            // of unloaded objects are not changed.
            if(targetObject!=null)
            {
                RelationshipComponent rc = targetObject.GetGameEntity().GetComponent<RelationshipComponent>();
                rc.RemoveTagType(type, tag);
            }
        }
    }
}
