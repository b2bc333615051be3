/*
 * Chooses and runs an NPC's behaviour from an XML rule file: the first condition collection whose
 * nodes all check true names the action collection to run on the entity. The file is read again on
 * every DoAction call, with no caching.
 */
using SydaVio.Helpers;
using SydaVio.Services;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SydaVio.Main.Services.NPCConditionService
{
    public class NPCConditionService : BaseService
    {
        public override void OnServiceStart()
        {
            
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public NonPlayerBehaviorCondition GetBehaviorCondition(string filename)
        {
            var resultXml = new XmlDocument();
            resultXml.XmlResolver = new XmlDummyResolver();
            // For example, filename guard loads data/conditionsForNPC/guard.xml through
            // PathUtils.GetPath, and the root element must be NonPlayerBehaviorCondition.
            resultXml.Load(PathUtils.GetPath("data/conditionsForNPC/" + filename + ".xml"));

            var beh = new NonPlayerBehaviorCondition(resultXml["NonPlayerBehaviorCondition"]);

            return beh;
        }

        public void DoAction(GameEntity entity)
        {
            var beh = GetBehaviorCondition(entity.config.GetString("conditionsFile", ""));
            var conditions = new List<bool>();
            string conditionName = "";
            for (var i = 0; i < beh.conditions.Length; i++)
            {
                conditions.Clear();

                // Every node in the collection is checked, with no early exit, before All tests
                // the results.
                for (var j = 0; j < beh.conditions[i].conditions.Length; j++)
                {
                    var curNode = beh.conditions[i].conditions[j];
                    conditions.Add(curNode.Check());
                }

                if (conditions.All(x => x))
                {
                    conditionName = beh.conditions[i].name;
                    break;
                }
            }

            // If no collection passed, conditionName stays empty, so only an action collection
            // whose name is an empty string would run. The first name match runs and then ends the
            // method.
            for (var i = 0; i < beh.actions.Length; i++)
            {
                if (conditionName != beh.actions[i].name) continue;
                for (var j = 0; j < beh.actions[i].actions.Length; j++)
                {
                    beh.actions[i].actions[j].Do(entity);
                }
                return;
            }
        }
    }
}
