/*
 * Runs sub-quests side by side and finishes when none of them is still running, or as soon as an
 * important sub-quest completes. Events and updates go only to RUNNING children, and start and
 * completion calls are forwarded to all of them. Tracking targets, objectives, zones and id or tag
 * lookups are gathered from the children. The group's final status is TIMEOUT if any child timed
 * out, and COMPLETED otherwise. Children are created by class name through CodeLoader and
 * Activator, both from quest elements in XML and from the type each child saved, so each class
 * needs a constructor that takes the QuestSystem.
 */
namespace SydaVio.QuestSystem.Quests
{
    using System.Collections;
    using System.Collections.Generic;
    using Core;
    using Xml = System.Xml;

    /// <summary>
    /// Parallel quest.
    /// </summary>
    public class ParallelQuest : BaseQuest
    {
        /// <summary>
        /// Child quests owned by the group, in order; the order decides which child wins in
        /// GetZones and FindQuestWithTag.
        /// </summary>
        private List<IQuestInterface> questList = new List<IQuestInterface>();

        /// <summary>
        /// The array is copied into a new list; null leaves the group empty.
        /// </summary>
        public ParallelQuest(QuestSystem system, IQuestInterface[] subQuests = null) : base(system)
        {
            if (subQuests != null)
            {
                this.questList = new List<IQuestInterface>(subQuests);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SydaVio.QuestSystem.Quests.ParallelQuest"/> class.
        /// </summary>
        /// <param name="system">System.</param>
        public ParallelQuest(QuestSystem system) : base(system)
        {
        }

        /// <summary>
        /// Left empty, so a system start does not record the group's start time; OnQuestStart does
        /// that and forwards the call to the children.
        /// </summary>
        public override void OnSystemStart()
        {
        }

        public override bool ProcessEvent(QuestSystemEvent qEvent)
        {
            base.ProcessEvent(qEvent);

            var processed = false;

            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING)
                {
                    // The child is called before the || test, so every running child sees the
                    // event even after another child has counted it. The result is true if any
                    // child did.
                    processed = this.questList[i].ProcessEvent(qEvent) || processed;
                }
            }

            return processed;
        }

        /// <summary>
        /// Example: child A is important and COMPLETED while B is RUNNING, so the group is
        /// complete; without the importance flag, B keeps it running. An empty group counts as
        /// complete.
        /// </summary>
        public override bool IsComplete()
        {
            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].IsImportant() && this.questList[i].GetStatus() == eQuestStatus.COMPLETED)
                {
                    return true;
                }
            }

            //Check if all complete
            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING)
                {
                    return false;
                }
            }

            return true;
        }

        public eQuestStatus GetCompleteStatus()
        {
            // Only TIMEOUT is checked; any other mix, FAILED children included, gives COMPLETED.
            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].GetStatus() == eQuestStatus.TIMEOUT)
                {
                    return eQuestStatus.TIMEOUT;
                }
            }

            return eQuestStatus.COMPLETED;
        }

        public override void Update()
        {
            // The base handles the group's own timer before the children are updated.
            base.Update();

            //Updates only running tasks. Optimizes the job.
            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING)
                {
                    this.questList[i].Update();
                    //If subtask gone we need an update manually
                    if (this.questList[i].GetStatus() != eQuestStatus.RUNNING)
                    {
                        // The group notifies the system for itself, because a child leaving
                        // RUNNING changes the group's progress.
                        this.questSystem.OnStatusChanged(this);
                    }
                }
            }

            //If all complete, complete me
            if (IsComplete())
            {
                // Assigned directly rather than through Complete, so that TIMEOUT can be stored.
                // Complete is then called on every child, which closes children still running when
                // an important child finished first.
                this.status = GetCompleteStatus();
                foreach (var item in questList)
                {
                    item.Complete();
                }
                this.questSystem.OnStatusChanged(this);
            }
        }

        public override void Serialize(Hashtable data)
        {
            base.Serialize(data);
            data["type"] = "SydaVio.QuestSystem.Quests.ParallelQuest";
            var save = new Hashtable();
            this.Save(save);
            data["save"] = save;
        }

        public override void Deserialize(Hashtable data)
        {
            base.Deserialize(data);
            Load(data["save"] as Hashtable);
        }

        public void Save(Hashtable dt)
        {
            // for each task serialize data to a Hashtable (dictionary)
            var tasksData = new Hashtable[this.questList.Count];
            for (int i = 0; i < this.questList.Count; i++)
            {
                var data = new Hashtable();
                // Each child's table includes its own "type" entry, which Load uses to pick the
                // class to create.
                this.questList[i].Serialize(data);

                tasksData[i] = data;
            }

            dt["quests"] = tasksData;
        }

        public void Load(Hashtable dt)
        {
            // Requires the quests key. Restored children are appended to the current list, so
            // loading into a non-empty group adds to it.
            var  questData = dt["quests"] as Hashtable[];

            // for each saved task, create an instance of its stored type,
            // then restore its state from the saved data
            for (int i = 0; i < questData.Length; i++)
            {
                var data = questData[i];
                var typeName = data["type"] as string;

                var classLoader = CodeLoader.instance;
                var classDefinition = classLoader.LoadClass(typeName);

                var task = System.Activator.CreateInstance(classDefinition, new object[] { this.questSystem }) as IQuestInterface;

                // A created instance that is not an IQuestInterface is skipped without error.
                if (task == null)
                {
                    continue;
                }

                task.Deserialize(data);

                this.questList.Add(task);
            }
        }

        public override IQuestInterface[] GetObjectives()
        {
            var ret = new List<IQuestInterface>();
            for (int i = 0; i < this.questList.Count; i++)
            {
                // A hidden child is skipped along with its nested objectives; visible nested
                // groups are flattened into one array.
                if (questList[i].IsVisible())
                {
                    ret.AddRange(questList[i].GetObjectives());
                }
            }

            return ret.ToArray();
        }

        public override QuestTrackingTarget[] GetTrackingTarget()
        {
            var ret = new List<QuestTrackingTarget>();

            for (int i = 0; i < this.questList.Count; i++)
            {
                // Only running children with visible tracking contribute, and a null array from a
                // child is skipped.
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING && this.questList[i].IsTrackingVisible())
                {
                    var targ = this.questList[i].GetTrackingTarget();
                    if (targ != null)
                    {
                        ret.AddRange(targ);
                    }
                }
            }

            return ret.ToArray();
        }

        public override bool IsTrackingEnabled()
        {
            for (int i = 0; i < this.questList.Count; i++)
            {
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING && this.questList[i].IsTrackingEnabled())
                {
                    return true;
                }
            }

            return false;
        }

        public override List<string> GetZones()
        {
            for (int i = 0; i < this.questList.Count; i++)
            {
                // Returns the zones of the first running child only; the children's zones are not
                // merged.
                if (this.questList[i].GetStatus() == eQuestStatus.RUNNING)
                {
                    return this.questList[i].GetZones();
                }
            }

            return new List<string>();
        }

        public override void DeserializeXML(Xml.XmlNode node)
        {
            base.DeserializeXML(node);

            foreach (Xml.XmlNode child in node.ChildNodes)
            {
                // Only quest elements become children; other elements are left to the base
                // readers. Each quest element requires a class attribute.
                if (child.Name == "quest")
                {
                    var classString = child.Attributes["class"].InnerText;
                    var classType = CodeLoader.instance.LoadClass(classString);
                    var quest = System.Activator.CreateInstance(classType, new object[] { this.questSystem }) as IQuestInterface;
                    quest.DeserializeXML(child);
                    this.questList.Add(quest);
                }
            }
        }

        /// <summary>
        /// Searches the group's own id first, then each subtree depth-first.
        /// </summary>
        public override bool Contain(string id)
        {
            if (id == GetId())
                return true;

            foreach (var item in questList)
            {
                if (item.Contain(id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The group itself wins over its children; after that, the first match found depth-first
        /// in list order is returned.
        /// </summary>
        public override IQuestInterface FindQuestWithTag(string tag)
        {
            if (this.GetTag() == tag)
            {
                return this;
            }

            for (int i = 0; i < this.questList.Count; i++)
            {
                var q = this.questList[i].FindQuestWithTag(tag);
                if (q != null)
                {
                    return q;
                }
            }

            return null;
        }

        public override IQuestInterface[] FindQuestsWithTag(string tag)
        {
            var ret = new List<IQuestInterface>();

            if (this.GetTag() == tag)
            {
                ret.Add(this);
            }

            for (int i = 0; i < this.questList.Count; i++)
            {
                var q = this.questList[i].FindQuestsWithTag(tag);
                if (q != null)
                {
                    ret.AddRange(q);
                }
            }

            return ret.ToArray();
        }

        public override void SetAdditionalStringVariables(Hashtable table, bool includeChildren = false)
        {
            base.SetAdditionalStringVariables(table, includeChildren);
            // With includeChildren, the same table is handed to every descendant, so all of them
            // share one variable set.
            if(includeChildren && questList != null)
            {
                foreach(var item in questList)
                {
                    item.SetAdditionalStringVariables(table, includeChildren);
                }
            }
        }

        public override void OnQuestStart()
        {
            base.OnQuestStart();
            foreach(var item in questList)
            {
                item.OnQuestStart();
            }
        }

        public override void Complete()
        {
            // The base completes the group only while it is RUNNING, but Complete is forwarded to
            // the children in either case.
            base.Complete();
            foreach(var item in questList)
            {
                item.Complete();
            }
        }
    }
}
