/*
 * Completes when a CLOSE_PACK_QUEST event names the given pack, and tracks the pack's first owner
 * as looked up through QuestStoryManager. Both the parameterised constructor and DeserializeXML
 * set the event name, the pack parameter, a count of one and the tracking target. The XML path
 * also turns on the near icon with a radius of 10. GetTrackingTarget returns the stored target, so
 * EventQuest's parameter-based search is not used.
 */
namespace SydaVio.QuestSystem.Quests
{
    using System.Collections;
    using SydaVio.Core;
    using SydaVio.Helpers;
    using Xml = System.Xml;

    public class ClosePackQuest : EventQuest
    {
        public ClosePackQuest(QuestSystem system, string packId) : base(system, "CLOSE_PACK_QUEST", packId, 1)
        {
            var pack = GameController.Service<QuestStoryManager>().GetPack(packId);
            this.trackingTarget = new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid, pack.GetOwnerId(0));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.ClosePackQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public ClosePackQuest(QuestSystem system) : base(system)
        {
        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);
            // Overwrites the type that the base wrote, so a save is restored as this class rather
            // than as a plain EventQuest.
            data["type"] = "SydaVio.QuestSystem.Quests.ClosePackQuest";
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
        }

        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            // Bypasses EventQuest.GetTrackingTarget, which would replace the pack owner target
            // with one searched for from the pack id.
            return new QuestTrackingTarget[] { trackingTarget };
        }

        public override void DeserializeXML(Xml.XmlNode node)
        {
            base.DeserializeXML(node);
            var data = new XmlSectionAccessor(node, "none");
            // The pack id comes from the packId element and becomes the single event parameter set
            // below.
            var packId = data.GetString("packId", "");

            var pack = GameController.Service<QuestStoryManager>().GetPack(packId);
            this.trackingTarget = new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid, pack.GetOwnerId(0));
            this.trackingTarget.showIconNear = true;
            this.trackingTarget.radius = 10f;

            this.eventName = "CLOSE_PACK_QUEST";
            this.eventCount = 1;
            this.eventParams = new string[] { packId };
        }
    }
}
