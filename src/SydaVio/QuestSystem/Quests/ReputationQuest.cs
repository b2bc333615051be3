/*
 * Quest that completes once the player's reputation with a named faction reaches a target, as read
 * from the ReputationService. The target comes from XML, and it is saved and restored through a
 * Hashtable tagged with the class name. The quest also exposes progress numbers for quest text and
 * reports reputation-change events as handled without passing them to the base quest.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.Services;
using UnityEngine;
using System.Linq;

namespace SydaVio.QuestSystem.Quests
{
    public class ReputationQuest : BaseQuest
    {
        private string fraction;
        private int reputation;

        private List<QuestTrackingTarget> questTargets = new List<QuestTrackingTarget>();

        public ReputationQuest(QuestSystem system, string fraction, int reputation) : base(system)
        {
            this.fraction = fraction;
            this.reputation = reputation;
        }

        public ReputationQuest(QuestSystem system) : base(system)
        {
        }

        /// <summary>
        /// Adds progress values for quest text on top of the base variables.
        /// </summary>
        protected override Hashtable GetStringVars()
        {
            var hashtable = base.GetStringVars();
            hashtable.Add("target_count", reputation);
            var current = GameController.Service<ReputationService>().GetReputation(fraction);
            // Capped at the target: with a target of 10 and a current value of 14, the text shows
            // 10 of 10.
            hashtable.Add("current_count", current > reputation ? reputation : current);
            return hashtable;
        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);
            data["type"] = "SydaVio.QuestSystem.Quests.ReputationQuest";
            data["questTargets"] = questTargets.Select(x => x.Serialize()).ToArray();
            data["fraction"] = fraction;
            data["reputation"] = reputation;
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
            Hashtable[] questTargetsData;

            questTargetsData = data["questTargets"] as Hashtable[];

            // Appends the restored targets to the list already held rather than replacing it.
            for (int i = 0; i < questTargetsData.Length; i++)
            {
                var q = new QuestTrackingTarget();
                q.Deserialize(questTargetsData[i]);
                questTargets.Add(q);
            }
            fraction = data["fraction"] as string;
            // The unboxing cast requires an int, which Serialize stores.
            reputation = (int)data["reputation"];
        }

        #region Tracking
        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            return questTargets.ToArray();
        }
        #endregion

        #region Zones
        public override List<string> GetZones()
        {
            return new List<string>();
        }

        public override List<Vector2> GetPositionZones()
        {
            return base.GetPositionZones();
        }
        #endregion

        public override void DeserializeXML(XmlNode node)
        {
            base.DeserializeXML(node);
            
            var trackingNode = node.SelectSingleNode("tracking");
            if (trackingNode != null)
            {
                foreach (XmlNode n in trackingNode)
                {
                    questTargets.Add(QuestTrackingTarget.DeserializeXML(n));
                }
            }

            var accessor = new XmlSectionAccessor(node, "none");
            fraction = accessor.GetString("fraction", "");
            // Missing values default to an empty faction and a target of 0.
            reputation = accessor.GetInt("reputation", 0);
        }

        public override bool ProcessEvent(QuestSystemEvent ev)
        {
            // Reported as handled without calling the base. Completion itself is still detected in
            // Update.
            if (ev.eventName == "REPUTATION_CHANGED")
                return true;
            return base.ProcessEvent(ev);
        }

        public override void Update()
        {
            base.Update();
            if (IsComplete())
            {
                // Sets the status and notifies the quest system on every Update where the
                // condition holds.
                status = eQuestStatus.COMPLETED;
                questSystem.OnStatusChanged(this);
            }
        }

        public override bool IsComplete()
        {
            // The local variable shadows the field, so the comparison uses this.reputation as the
            // target. A target of 0 therefore completes as soon as the reputation is 0 or more.
            var reputation = GameController.Service<ReputationService>();
            return reputation.GetReputation(fraction) >= this.reputation;
        }
    }
}
