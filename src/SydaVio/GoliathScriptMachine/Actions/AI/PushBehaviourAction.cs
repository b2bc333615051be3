/*
 * Quest node that pushes an XML behaviour onto a loaded enemy. The XML comes from the "content"
 * meta value or, when that is empty, from the file at "path". It is then template-expanded against
 * the parent machine's global context before being handed to the enemy.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SydaVio.Core;
using SydaVio.Services;
using SydaVio.QuestSystem;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Entities.Enemies;

namespace SydaVio.GoliathScriptMachine.Actions.AI
{
    class PushBehaviourAction : QuestPackNode
    {
        public override void Do()
        {
			string guid = GetValueMeta("guid") as string;
			string path = GetValueMeta("path") as string;
            string content = GetValueMeta("content") as string;

            // Inline content wins over a path. The file is read only when content is empty and a
            // path is given.
            if (string.IsNullOrEmpty(content) && (!string.IsNullOrEmpty(path)))
            {
                content = File.ReadAllText(PathUtils.GetPath(path));
            }

            string pack_id = GetStringFromContextRecursively("pack_id");
            QuestPack pack = null;

            // When a pack_id is found in context, that quest pack is fetched and copied to context
            // before templating runs.
            if (!string.IsNullOrEmpty(pack_id))
            {
                pack = GameController.Service<QuestStoryManager>().GetPack(pack_id);
                CopyAllToContext(pack);
            }

            // File reading and templating happen even when the target is not loaded; in that case
            // the result is simply not used.
            if (!string.IsNullOrEmpty(content))
            {
                content = StringHelper.Template(content, new IDictionary[] { parent_machine.globalContext });
            }

            if (GameController.instance.streamController.IsGuidLoaded(guid))
            {
                GameEntity ent = GameController.instance.streamController.GetObjectByGUID(guid).GetGameEntity();

                if (ent is EnemyEntity)
                {
                    EnemyEntity enemy = ent as EnemyEntity;

                    // If content is still empty after both sources, the enemy is left untouched.
                    if (!string.IsNullOrEmpty(content))
                        enemy.PushBehaviourXML(content);
                }
            }
        }
    }
}
