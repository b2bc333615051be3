/*
 * Script node that adds a tag to a relationship type for the object named by "guid". A loaded
 * object gets the tag through its RelationshipComponent. An unloaded object gets it written into
 * its stream storage under "remoteTagTypes", a map from type to tag list.
 */
using System.Collections.Generic;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class AddTypeToRelationshipByGuidAction : QuestPackNode
    {
        public override void Do()
        {
            string guid = this.GetValueMeta("guid") as string;
            string tag = this.GetValueMeta("tag") as string;
            string type = this.GetValueMeta("type") as string;
            
            
            GameObject targetObject = GameController.instance.streamController.GetObjectByGUID(guid);
            if(targetObject!=null)
            {
                RelationshipComponent rc = targetObject.GetGameEntity().GetComponent<RelationshipComponent>();
                if(rc!=null)
                {
                    rc.AddTagType(type, tag);                    
                }
           } else
            {
                // The object is not loaded, so the stored record is used instead, if one exists.
                var space = GameController.instance.streamController.GetStorageByGUID(guid);
                if (space != null)
                {

                    Dictionary<string, List< string>> remoteTagTypes = new Dictionary<string, List<string>>();
                    // Starting from the stored map keeps earlier tags; a null stored value is
                    // replaced by an empty map.
                    if (space._storage.ContainsKey("remoteTagTypes"))
                    {
                        remoteTagTypes = (Dictionary<string, List<string>>)space.GetObject("remoteTagTypes");
                        if (remoteTagTypes == null) remoteTagTypes = new Dictionary<string, List<string>>();
                    }

                    if (!remoteTagTypes.ContainsKey(type)) remoteTagTypes.Add(type, new List<string>());
                    // Duplicates are not checked, so adding the same tag twice stores it twice.
                    remoteTagTypes[type].Add(tag);

                    // Written back so that a newly created map is also saved in the storage.
                    space.SetObject("remoteTagTypes", remoteTagTypes);
                }
            }
        }
    }
}
