/*
 * Extends EventQuest with a fixed list of tracking targets read from a tracking element in the
 * quest definition, in place of the single target searched for from the event parameter.
 * GetTrackingTarget returns this list, which stays empty unless XML or a save fills it. GetZones
 * returns an empty list. The targets are saved under questTargets as an array of tables and
 * rebuilt on load.
 */
namespace SydaVio.QuestSystem.Quests
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using Xml = System.Xml;
    using UnityEngine;

    public class CustomTrackingEventQuest : EventQuest
    {
        /// <summary>
        /// Targets reported by GetTrackingTarget. They are filled only by DeserializeXML or
        /// Deserialize.
        /// </summary>
        private List<QuestTrackingTarget> questTargets = new List<QuestTrackingTarget>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.CustomTrackingEventQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public CustomTrackingEventQuest(QuestSystem system, string evName, string evParams, int evCount) : base(system,evName,evParams,evCount)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.CustomTrackingEventQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public CustomTrackingEventQuest(QuestSystem system) : base(system)
        {

        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);

            data["type"] = "SydaVio.QuestSystem.Quests.CustomTrackingEventQuest";
            // Stored as a Hashtable[] so that Deserialize can read it back with an as Hashtable[]
            // cast.
            data["questTargets"] = this.questTargets.Select(x => x.Serialize()).ToArray();

        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);

            // Requires the questTargets key. The restored targets are appended to the current
            // list.
            var target = data["questTargets"] as Hashtable[];
            for(int i = 0; i < target.Length; i++)
            {
                var tr = new QuestTrackingTarget();
                tr.Deserialize(target[i]);
                this.questTargets.Add(tr);
            }
        }

        /// <summary>
        /// The list is copied, so callers cannot change the stored targets through the returned
        /// array.
        /// </summary>
        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            return this.questTargets.ToArray();
        }

        public override List<string> GetZones()
        {
            return new List<string>();
        }

        public override List<Vector2> GetPositionZones()
        {
            return base.GetPositionZones();
        }

        public override void DeserializeXML(Xml.XmlNode node)
        {
            base.DeserializeXML(node);

            // Each child node of the tracking element becomes one target; without that element the
            // list stays empty.
            var trackNode = node.SelectSingleNode("tracking");
            if(trackNode != null)
            {
                foreach(Xml.XmlNode child in trackNode)
                {
                    questTargets.Add(QuestTrackingTarget.DeserializeXML(child));
                }
            }
        }

    }
}
