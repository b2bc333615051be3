/*
 * Completes after a named game event has been seen a set number of times. The event name,
 * comma-separated parameters and count come from the constructor or from DeserializeXML.
 * ProcessEvent decrements the remaining count for each event that MatchAnd accepts, and Update
 * marks the quest COMPLETED once the count reaches zero or below. A FORCE_COMPLETE_QUEST event
 * whose first parameter is this quest's id sets the count to zero at once. The first parameter
 * also names what to track: GetTrackingTarget resolves it to a world object on each call, and
 * GetZones reports it as a zone when tracking is off.
 */
namespace SydaVio.QuestSystem.Quests
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Extensions;
    using Helpers;
    using Zentevel.WorldStream.Grid;
    using Xml = System.Xml;

    public class EventQuest : BaseQuest
    {
        protected string eventName;

        protected string[] eventParams;

        /// <summary>
        /// Events still needed. It counts down and can drop below zero when more matching events
        /// arrive.
        /// </summary>
        protected int eventCount = 1;

        /// <summary>
        /// The starting count, kept for progress text and for recounts in subclasses.
        /// </summary>
        protected int eventCountMax = 1;

        public EventQuest(QuestSystem system, string evName, string evParams, int evCount):base(system)
        {
            this.eventName = evName;
            // Empty entries are dropped and spaces are kept: "a,,b" gives ["a","b"], and "" gives
            // an empty array.
            this.eventParams = evParams.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            this.eventCount = evCount;
            this.eventCountMax = evCount;

        }

        public EventQuest(QuestSystem system) : base(system)
        {

        }

        public void SetTrackingTarget(QuestTrackingTarget target)
        {
            this.trackingTarget = target;
        }

        /// <summary>
        /// complete_count is the maximum minus the remaining count, capped at the maximum. Example:
        /// max 5, remaining 2 gives 5, 2 and 3. Each parameter i adds target_param_i, plus
        /// target_param_i_numeric set to the remaining count. Add is used, so the additional
        /// variables must not already use these names.
        /// </summary>
        protected override Hashtable GetStringVars()
        {
            var h = base.GetStringVars();
            h.Add("target_count", this.eventCountMax);
            h.Add("current_count", this.eventCount);

            var completeCount = this.eventCountMax - this.eventCount;
            h.Add("complete_count", completeCount > eventCountMax ? eventCountMax : completeCount);

            for(int i = 0; i < eventParams.Length; i++)
            {
                h.Add("target_param_" + i, eventParams[i]);
                h.Add("target_param_" + i + "_numeric", eventCount);
            }

            return h;
        }

        public override void Serialize(Hashtable data)
        {
           base.Serialize(data);
           data["type"] = "SydaVio.QuestSystem.Quests.EventQuest";
           data["eventName"] = this.eventName;
           data["eventCount"] = this.eventCount;
           data["eventCountMax"] = this.eventCountMax;
           data["eventParams"] = this.eventParams;
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
            this.eventName = data["eventName"] as string;
            this.eventCount = (int)data["eventCount"];
            this.eventCountMax= (int)data["eventCountMax"];
            this.eventParams = data["eventParams"] as string[];
        }

        public override bool ProcessEvent(QuestSystemEvent qEvent)
        {
            base.ProcessEvent(qEvent);
            // Returning true tells the caller that the event counted for this quest. The base
            // result is always false and is ignored.
            if (qEvent.MatchAnd(this.eventName, this.eventParams))
            {
                this.eventCount--;

                return true;
            }else if(qEvent.eventName == "FORCE_COMPLETE_QUEST" && qEvent.eventParams[0] == id)
            {
                this.eventCount = 0;
                return true;
            }

            return false;
        }

        public override bool IsComplete()
        {
            return this.eventCount <= 0;
        }

        public override void Update()
        {
            base.Update();
            if (IsComplete())
            {
                this.status = eQuestStatus.COMPLETED;
                this.questSystem.OnStatusChanged(this);
            }
        }

        public override List<string> GetZones()
        {
            // A zone is reported only while tracking is off, and it is the first event parameter.
            if (!trackingEnabled && this.eventParams != null && this.eventParams.Length >= 1)
            {
                var c = new List<string>();
                c.Add(this.eventParams[0]);
                return c;
            }
            return new List<string>();
        }

        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            // The target is searched for again on each call, so it follows the player's current
            // position; the array can hold a single null.
            trackingTarget = FindTrackingTarget();
            return base.GetTrackingTarget();
        }

        /// <summary>
        /// Search order for the first parameter: a streamed object whose GUID equals it, then the
        /// storage nearest the player that matches it, then the first object carrying it as a tag.
        /// Returns null when there are no parameters, no player entity or no match.
        /// </summary>
        protected QuestTrackingTarget FindTrackingTarget()
        {
            if (this.eventParams == null || eventParams.Length == 0 || GameController.instance.playerEntity == null)
                return null;
            var search = eventParams[0];
            if (GameController.instance.streamController.IsGuidExists(search))
            {
                return new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid, search);
            }
            else
            {
                var storage = GameController.instance.streamController.FindNearestStorage(search, GameController.instance.playerEntity.transform.position);
                if (storage != null)
                {
                    return new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid, storage.GetGUID() );
                }
                else
                {
                    var objs = GameController.instance.streamController.tagDatabase.GetObjectsByTag(search);
                    if (objs != null && objs.Count > 0)
                    {
                        return new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid, objs[0].GetGameEntity().GUID);
                    }
                    return null;
                }
            }
        }

        public override void DeserializeXML(Xml.XmlNode node)
        {
            base.DeserializeXML(node);
            var data = new XmlSectionAccessor(node, "none");
            this.eventParams = data.GetString("event_params","").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToArray();
            this.eventName = data.GetString("event", "");
            // event_count defaults to 0, so a definition without it counts as complete at the
            // first Update.
            this.eventCount = data.GetInt("event_count", 0);
            this.eventCountMax = eventCount;
        }
    }
}
