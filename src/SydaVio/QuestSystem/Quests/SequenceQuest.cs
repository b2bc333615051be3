/*
 * Composite quest that runs child quests one after another. The first child still RUNNING receives
 * events and updates, and its answers stand for the whole sequence's tracking and zones. When no
 * child is running, the sequence finishes, becoming TIMEOUT if any child timed out and COMPLETED
 * otherwise, and it completes every child. Children are built from XML "quest" nodes or from saved
 * Hashtables by loading the class named in each entry and calling its constructor that takes the
 * quest system. Searches by tag and id, string variables, start and completion all recurse into
 * the children.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Collections;
using SydaVio.Core;
namespace SydaVio.QuestSystem.Quests
{
    public class SequenceQuest : BaseQuest
    {
        /// <summary>
        /// Order matters, because list position decides which child is active.
        /// </summary>
        private List<IQuestInterface> questList = new List<IQuestInterface>();
        
        public SequenceQuest(QuestSystem system, params IQuestInterface[] subQuests) : base(system)
        {
            if(subQuests != null)
                questList = new List<IQuestInterface>(subQuests);
        }

        public SequenceQuest(QuestSystem system) : base(system)
        {
        }

        public override void OnSystemStart()
        {
        }

        public override bool ProcessEvent(QuestSystemEvent qEvent)
        {
            // The base result is ignored. Only the active child's result is returned, or false
            // when no child is running.
            base.ProcessEvent(qEvent);
            for (int q = 0; q < questList.Count; ++q)
                if (questList[q].GetStatus() == eQuestStatus.RUNNING)
                {
                    var res = questList[q].ProcessEvent(qEvent);
                    return res;
                }
            return false;
        }

        public override bool IsComplete()
        {
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.RUNNING)
                    return false;
            return true;
        }

        public eQuestStatus GetCompleteStatus()
        {
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.TIMEOUT)
                    return eQuestStatus.TIMEOUT;
            return eQuestStatus.COMPLETED;
        }

        public override void Update()
        {
            base.Update();
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.RUNNING)
                {
                    questList[i].Update();
                    // When a child stops running, the quest system is notified and the loop moves
                    // on, so the next running child is updated in the same tick. A child that is
                    // still running stops the loop.
                    if (questList[i].GetStatus() != eQuestStatus.RUNNING)
                        questSystem.OnStatusChanged(this);
                    else
                        break;
                }
            if (IsComplete())
            {
                status = GetCompleteStatus();
                // complete all
                foreach (var quest in questList)
                    quest.Complete();
                questSystem.OnStatusChanged(this);
            }
        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);
            data["type"] = "SydaVio.QuestSystem.Quests.SequenceQuest";
            var saveData = new Hashtable();
            // Children are nested under "save" as an array of their own Hashtables, each carrying
            // its "type".
            Save(saveData);
            data["save"] = saveData;
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
            Load(data["save"] as Hashtable);
        }

        public void Save(Hashtable dt)
        {
            var qList = new Hashtable[questList.Count];
            for (int i = 0; i < questList.Count; ++i)
            {
                var subDT = new Hashtable();
                questList[i].Serialize(subDT);
                qList[i] = subDT;
            }
            dt["quests"] = qList;
        }

        public void Load(Hashtable dt)
        {
            var qList = dt["quests"] as Hashtable[];
            // Appends to questList, so loading into a sequence that already has children keeps
            // them.
            for(int i = 0; i < qList.Length; ++i)
            {
                var subDT = qList[i];
                var questClass = subDT["type"] as string;
                var type = CodeLoader.instance.LoadClass(questClass);
                // Each class needs a constructor that takes only a QuestSystem. An entry whose
                // class does not yield an IQuestInterface is skipped.
                var quest = Activator.CreateInstance(type, new object[] { questSystem }) as IQuestInterface;
                if (quest == null)
                    continue;
                quest.Deserialize(subDT);
                questList.Add(quest);
            }
        }

        public override IQuestInterface[] GetObjectives()
        {
            var objectives = new List<IQuestInterface>();
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].IsVisible())
                {
                    objectives.AddRange(questList[i].GetObjectives());
                    // Visible children are listed in order, and the loop stops after the first
                    // running one, so later objectives stay hidden. Invisible children are
                    // skipped.
                    if (questList[i].GetStatus() == eQuestStatus.RUNNING)
                        break;
                }
            return objectives.ToArray();
        }

        #region Tracking
        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.RUNNING && questList[i].IsTrackingVisible())
                    return questList[i].GetTrackingTarget();
            return null;
        }

        public override bool IsTrackingEnabled()
        {
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.RUNNING)
                    return questList[i].IsTrackingEnabled();
            return false;
        }
        #endregion

        #region Zone
        public override List<string> GetZones()
        {
            for (int i = 0; i < questList.Count; ++i)
                if (questList[i].GetStatus() == eQuestStatus.RUNNING)
                    return questList[i].GetZones();
            return new List<string>();
        }
        #endregion

        public override void DeserializeXML(XmlNode node)
        {
            base.DeserializeXML(node);

            // Only child elements named "quest" become sub-quests, in document order, and each
            // needs a "class" attribute.
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "quest")
                {
                    var questClass = n.Attributes["class"].InnerText;
                    var type = CodeLoader.instance.LoadClass(questClass);
                    var quest = Activator.CreateInstance(type, new object[] { questSystem }) as IQuestInterface;
                    quest.DeserializeXML(n);
                    questList.Add(quest);
                }
            }
        }

        public override bool Contain(string id)
        {
            // Searches the whole tree, so quests inside nested sequences are matched by id too.
            if (id == GetId()) return true;
            foreach (var q in questList)
                if (q.Contain(id)) return true;
            return false;
        }

        public override IQuestInterface[] FindQuestsWithTag(string tag)
        {
            var result = new List<IQuestInterface>();
            // Collects this quest first, then the matches from each child depth-first.
            if(GetTag() == tag)
                result.Add(this);
            for (int i = 0; i < questList.Count; ++i)
            {
                var subRes = questList[i].FindQuestsWithTag(tag);
                if(subRes != null)
                    result.AddRange(subRes);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the first match in pre-order: this quest, then each child's subtree in list
        /// order.
        /// </summary>
        public override IQuestInterface FindQuestWithTag(string tag)
        {
            if (GetTag() == tag)
                return this;
            for (int i = 0; i < questList.Count; ++i)
            {
                var subRes = questList[i].FindQuestWithTag(tag);
                if (subRes != null)
                    return subRes;
            }
            return null;
        }

        public override void SetAdditionalStringVariables(Hashtable table, bool includeChildren = false)
        {
            base.SetAdditionalStringVariables(table, includeChildren);

            // Children are visited only when asked, and each child is asked to include its own
            // children.
            if (includeChildren && questList != null)
            {
                foreach(var quest in questList)
                {
                    quest.SetAdditionalStringVariables(table, true);
                } 
            }
        }

        public override void OnQuestStart()
        {
            base.OnQuestStart();
            // Every child is started at once, not only the first.
            foreach (var quest in questList)
                quest.OnQuestStart();
        }
        public override void Complete()
        {
            base.Complete();
            foreach (var quest in questList)
                quest.Complete();
        }
    }
}
