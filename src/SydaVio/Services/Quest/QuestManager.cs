/*
 * Owns the active and completed quest lists and forwards game events to every active quest. It
 * creates quests by looking up a class name in the quest config table. Update polls on a short
 * interval, moves timed-out and complete quests to the completed list, and raises the matching
 * events. Save and Load store both lists in a Hashtable keyed by a running index with a status
 * string, recreating each quest from its name on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio.UI.Narrative;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Services.Quest {
    public class QuestManager : BaseService {
        private List<Quest> questList;
        private List<Quest> completedQuestList;
        public delegate void QuestCompleteDelegate(Quest quest);
        public event QuestCompleteDelegate OnQuestComplete;
        public delegate void QuestRemovedDelegate(Quest quest);
        public event QuestRemovedDelegate OnQuestRemoved;
        public delegate void QuestAddedDelegate(Quest quest);
        public event QuestAddedDelegate OnQuestAdded;
        public delegate void QuestLoadedDelegate(Quest quest);
        public event QuestLoadedDelegate OnQuestLoaded;
        public delegate void QuestProgressDelegate(Quest quest);
        public event QuestProgressDelegate OnQuestProgress;
        /// <summary>
        /// Seconds between completion passes in Update; currentInterval counts down from it.
        /// </summary>
        private float questUpdateInterval = 0.3f;
        
        // Current update interval
        private float currentInterval;
        
        // Current quest to display
        private Quest curentShowQuest;
        
        public QuestManager() {
            questList = new List<Quest>();
            completedQuestList = new List<Quest>();
            currentInterval = questUpdateInterval;
        }
        
        public override void OnServiceStart() {
            base.OnServiceStart();
            for (int i = 0; i < questList.Count; i++) questList[i].OnServiceStart();
        }
        
        /**
	 * Get available quests
	 */
        public List<Quest> GetCurrentQuests() {
            return questList;
        }
        
        /**
	 * Get completed quests
	 */
        public List<Quest> GetDoneQuests() {
            return completedQuestList;
        }
        
        public Quest CreateQuestByName(string name) {
            // The quest config row named after the quest gives its type; an empty or missing type
            // yields null.
            string questType = ConfigDatabase.instance.GetTable("quest").GetString(name, "type");
            if (string.IsNullOrEmpty(questType)) return null;
            
            // Load quest reflection
            Type questClass = CodeLoader.instance.LoadClass(questType);
            if (questClass != null) {
                // Quest classes need a constructor taking the name and this manager.
                Quest quest = Activator.CreateInstance(questClass, name, this) as Quest;
                return quest;
            }
            
            return null;
        }
        
        public void RegisterQuest(string name) {
            // Names already registered are ignored, so each quest name is active at most once.
            if (questList.All(x => x.GetName() != name)) {
                Quest quest = CreateQuestByName(name);
                if (quest != null) RegisterQuest(quest);
            }
        }
        
        /**
	 * Select quest to show
	 */
        public void SelectQuest(Quest quest) {
            // Deselect all quests
            for (int i = 0; i < questList.Count; i++) questList[i].DeselectQuest();
            // Passing null just clears the selection once every quest is deselected.
            if (quest == null) {
                return;
            }
            curentShowQuest = quest;
            curentShowQuest.Select();
        }
        
        /**
	 * Register custom quest
	 */
        public void RegisterQuest(Quest quest) {
            if (questList.All(x => x.GetName() != quest.GetName())) {
                // Tags the quest with the world loaded at registration so that
                // GetQuestsByWorldGUID can filter by it.
                quest.nativeWorldGUID = GameController.instance.worldLoadInfo.uuid;
                quest.OnServiceStart();

                // The first quest added to an empty list is shown automatically.
                if (questList.Count == 0) {
                    SelectQuest(quest);
                }
                questList.Add(quest);

                if (OnQuestAdded != null) {
                    OnQuestAdded(quest);
                }
            }
        }

        /**
	 * Filter quests by parent world
	 */
        public List<Quest> GetQuestsByWorldGUID(string guid) {
            List<Quest> quests = new List<Quest>();
            for (int i = 0; i < questList.Count; i++) {
                if (questList[i].nativeWorldGUID == guid) {
                    quests.Add(questList[i]);
                }
            }

            return quests;
        }
        
        /**
	 * Remove quest by object
	 */
        public void RemoveQuest(Quest quest) {
            questList.Remove(quest);
            if (OnQuestRemoved != null) {
                OnQuestRemoved(quest);
            }

            // The quest window is hidden only when the removed quest was the one on display.
            if (quest.isShow) {
                GameController.instance.StartCoroutine(GameController.Service<UIQuestsWindow>().Hide());
            }
        }
        
        /**
	 * This method should complete subquest if event body matches with current subquest type
	 */
        public void ProcessEvent(string eventName, string[] parameters = null) {
            ProcessEvent(new QuestEvent(eventName, parameters));
        }
        
        /**
	 * This method should complete subquest if event body matches with current subquest type
	 */
        public void ProcessEvent(QuestEvent ev) {
            // Every active quest sees the event. The progress event and the global list-changed
            // event fire only for quests that return true, and only when OnQuestProgress has a
            // subscriber.
            questList.ForEach(x => {
                    bool result = x.ProcessEvent(ev);
                    if (!result) return;
                    if (OnQuestProgress != null) {
                        OnQuestProgress(x);
                        GlobalEvents.Execute("EVENT_QUEST_LIST_CHANGED", new object[] { x });
                    }
                }
            );
        }
        
        /**
	 * Service update
	 */
        public override bool NeedUpdate() {
            return true;
        }

        public void CompleteQuest(string name) {
            // Quests such as EventQuest and FindQuest treat this event, with their own name as the
            // first parameter, as immediate completion.
            ProcessEvent("FORCE_COMPLETE_QUEST", new[] {name});
        }
        
        /**
	 * Update service
	 */
        public override void Update() {
            // deltaTime is subtracted every frame, so the pass runs roughly every 0.3 seconds.
            currentInterval -= Time.deltaTime;
            if (currentInterval < 0) {
                List<Quest> completeQuests = new List<Quest>();
                questList.ForEach(x => {
                        // A Timer above zero makes the quest time-limited: once game time since
                        // StartQuestTime exceeds it, the quest is marked failed and queued for
                        // removal.
                        if (x.Timer > 0) {
                            if (GameController.instance.gameTime - x.StartQuestTime > x.Timer) {
                                completeQuests.Add(x);
                                x.Faild = true;
                                
                                // Without a subscriber, this returns from the lambda for this
                                // quest and skips the completion check below.
                                if (OnQuestComplete == null) return;
                                OnQuestComplete(x);
                            }
                        }
                        if (x.IsComplete()) {
                            completeQuests.Add(x);
                            // OnComplete and the event run only when OnQuestComplete has a
                            // subscriber; the quest is moved to the completed list either way.
                            if (OnQuestComplete != null) {
                                x.OnComplete();
                                OnQuestComplete(x);
                            }
                        }
                    }
                );
                completedQuestList.AddRange(completeQuests);

                // Removal happens after the ForEach so that questList is not changed while it is
                // being walked.
                completeQuests.ForEach(RemoveQuest);
                currentInterval = questUpdateInterval;
            }
        }
        
        
        /**
	 * Save quest service data
	 */
        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld) {
            Hashtable xml = new Hashtable();
            Save(xml);
            data.Add("questManager", xml);
        }
        
        /**
	 * Save quest
	 */
        public void Save(Hashtable dt) {
            // Active quests take keys 0 to n-1 and completed ones continue from n, each tagged
            // with its status string.
            int i = 0;
            questList.ForEach(quest => {
                    Hashtable questData = new Hashtable() { { "name", quest.GetName() }, { "status", "In Progress" } };
                    quest.Save(questData);
                    dt.Add(i, questData);
                    i++;
                }
            );
            
            completedQuestList.ForEach(quest => {
                    Hashtable questData = new Hashtable() { { "name", quest.GetName() }, { "status", "Done" } };
                    quest.Save(questData);
                    dt.Add(i, questData);
                    i++;
                }
            );
        }

        public static QuestManager Deserialize(string directory, Hashtable data, Hashtable dtWorld) {
            // The fresh instance has no subscribers yet, so OnQuestLoaded is not raised during
            // this load; OnServiceStart later starts the loaded active quests.
            QuestManager qm = new QuestManager();
            qm.Load(data["questManager"] as Hashtable);
            return qm;
        }

        /**
	 * Load quests
	 */
        public void Load(Hashtable dt) {
            foreach (DictionaryEntry item in dt) {
                Hashtable data = (Hashtable)item.Value;
                string name = (string)data["name"];
                string status = (string)data["status"];

                string questType = ConfigDatabase.instance.GetTable("quest").GetString(name, "type");
                // Quests whose type no longer resolves are skipped rather than stopping the load.
                if (string.IsNullOrEmpty(questType)) continue;
                Type questClass = CodeLoader.instance.LoadClass(questType);
                if (questClass == null) continue;

                Quest quest = Activator.CreateInstance(questClass, name, this) as Quest;
                if (quest == null) {
                    continue;
                }
                quest.Load(data);
                // Any status other than the two written by Save drops the quest.
                switch (status) {
                    case "In Progress": {
                        questList.Add(quest);

                        if (OnQuestLoaded != null) {
                            OnQuestLoaded(quest);
                        }

                        break;
                    }
                    case "Done": {
                        completedQuestList.Add(quest);
                        break;
                    }
                }
            }
        }
    }
}
