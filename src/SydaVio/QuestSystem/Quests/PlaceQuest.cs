/*
 * Quest that completes once the player is within a set distance of a tagged world place, checked
 * through the WorldPlaceManager service on every Update. The place tag, distance and tracking
 * targets come from XML at definition time. They round-trip through a Hashtable for saves, where
 * the "type" entry lets the loader recreate the class through its single-argument constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;
using System.Linq;

namespace SydaVio.QuestSystem.Quests
{
    public class PlaceQuest : BaseQuest
    {
        private string placeTag;
        private float distance;

        private List<QuestTrackingTarget> questTargets = new List<QuestTrackingTarget>();

        public PlaceQuest(QuestSystem system,string placeTag,float distance) : base(system)
        {
            this.placeTag = placeTag;
            this.distance = distance;
        }

        /// <summary>
        /// Used when the quest is recreated by reflection; the fields are filled afterwards by
        /// Deserialize or DeserializeXML.
        /// </summary>
        public PlaceQuest(QuestSystem system) : base(system)
        {
        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);
            data["type"] = "SydaVio.QuestSystem.Quests.PlaceQuest";
            data["questTargets"] = questTargets.Select(x => x.Serialize()).ToArray();
            data["placeTag"] = placeTag;
            data["distance"] = distance;
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
            Hashtable[] questTargetsData;

            // Appends to the existing list rather than replacing it.
            questTargetsData = data["questTargets"] as Hashtable[];

            for (int i = 0; i < questTargetsData.Length; i++)
            {
                var q = new QuestTrackingTarget();
                q.Deserialize(questTargetsData[i]);
                questTargets.Add(q);
            }
            placeTag = data["placeTag"] as string;
            // The unboxing cast requires a float, which Serialize stores.
            distance = (float)data["distance"];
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
                // Each child of the tracking node becomes one tracking target.
                foreach (XmlNode n in trackingNode)
                {
                    questTargets.Add(QuestTrackingTarget.DeserializeXML(n));
                }
            }

            var accessor = new XmlSectionAccessor(node, "none");
            placeTag = accessor.GetString("place", "");
            // When no distance is given, the default of 0 requires the reported distance to the
            // place to be exactly 0 or less.
            distance = accessor.GetFloat("distance", 0);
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
            var placeManager = GameController.Service<WorldPlaceManager>();
            // Example: with a distance of 5, a player 4.2 away completes the quest, while one 5.1
            // away does not.
            return placeManager.GetDistanceToPlayer(placeTag) <= distance;
        }
    }
}
