/*
 * Script node that gives an enemy a behaviour tree as XML text. The text comes from "behaviour"
 * or, when that is empty, from the file at "path". A path of "DEFAULT" picks the behaviour in the
 * enemy config for the GUID's entity type, or a default file. The text is templated with the
 * machine's global context after CopyAllToContext runs with the quest pack. It is then set on a
 * loaded EnemyEntity, or stored as "behaviourContent" in an unloaded object's storage.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions;
using UnityEngine;
using SydaVio.Entities.Enemies;
using System.Collections;

using SydaVio.Zentevel.WorldStream;
using System.Collections.Generic;

using SydaVio.Helpers;
using SydaVio.QuestSystem;

namespace SydaVio.GoliathScriptMachine.Actions
{
    class SetBehaviourByGuidAction : QuestPackNode
    {
        public override void Do()
        {
            var behaviour = GetValueMeta("behaviour") as string;
            var guid = GetValueMeta("guid") as string;
            var behaviourPath = GetValueMeta("path") as string;

            // The pack id is looked up through the context chain; when there is none,
            // CopyAllToContext receives null.
            var packId = this.GetStringFromContextRecursively("pack_id");
            QuestPack qp = null;
            if (!string.IsNullOrEmpty(packId))
            {
                qp = GameController.Service<QuestStoryManager>().GetPack(packId);
            }
            CopyAllToContext(qp);
            
            
            
            if (string.IsNullOrEmpty(behaviour))
            {
                if (behaviourPath == "DEFAULT")
                {
                    if(GameController.instance.streamController.IsGuidExists(guid))
                    {
                        // The enemies config section is keyed by the GUID's entity type; a missing
                        // behaviour entry gives an empty path.
                        behaviourPath = ConfigDatabase.instance.GetSection("enemies", GameController.instance.streamController.GetEntityTypeByGuid(guid)).GetString("behaviour", "");
                    } else
                    {
                        behaviourPath = "data/config/behaviours/default.xml";
                    }
                }

                behaviour = System.IO.File.ReadAllText(
                    PathUtils.GetPath(behaviourPath));
            }

            
            if (GameController.instance.streamController.IsGuidLoaded(guid))
            {
                GameEntity entity = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();
                if (entity is EnemyEntity)
                {
                    (entity as EnemyEntity).SetBehaviourTreeXML(
                        StringHelper.Template(behaviour, new IDictionary[]{this.parent_machine.globalContext})
                        );
                }
            }
            else
            {
                var storage = GameController.instance.streamController.GetStorageByGUID(guid);
                if(storage!=null)
                {
                    // Stored already templated, so the context values at this moment are fixed
                    // into the text.
                    storage.SetString("behaviourContent", StringHelper.Template(behaviour, new IDictionary[]{this.parent_machine.globalContext}));
                }
            }
        }
    }
}
