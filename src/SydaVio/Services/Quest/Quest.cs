/*
 * A base quest read from the "quest" config section with its name. It loads a translated header
 * and description, comma-separated complete actions, an owner, an optional timer, a point of
 * interest for the arrow service, and an optional script machine. Completion is decided by that
 * machine, which IsComplete runs with state "QUEST_COMPLITE_CONDITION" until it reports a positive
 * result. OnComplete runs it again with "QUEST_ONCOMPLITE" and then adds each reward to the
 * inventory. Most members are virtual so subclasses can replace event handling, objectives and
 * rewards; the base type serves as its own single objective and ignores events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SydaVio.Services.Quest
{
    public class Quest
    {
        protected readonly string name;
        protected string header;
        protected string description;
        public bool isShow = false;
        protected IniSectionAccessor config;

        protected QuestManager questManager;
        protected Item[] reward;

        protected string GUID;

        public string owner;
        protected string[] completeActions;

        public string poiId;
        public float iconRadius;
        public string iconPath;
        /// <summary>
        /// Created only when the section has a "gds_complite" path and null otherwise. In that case
        /// IsComplete returns CompliteFromGds as it stands, which changes only if it is set from
        /// outside.
        /// </summary>
        public global::GoliathScriptMachine.ScriptMachine machine;
        public string nativeWorldGUID = "";

        public bool isOld = false;

        public bool Faild = false;
        public bool CompliteFromGds = false;

        public float Timer;
        public float StartQuestTime;

        private SydaVio.Components.Character.PlayerManager player;

        public Quest(string name ,QuestManager questManager)
        {
            // A new GUID is made on each construction; Load overwrites it with the saved one.
            GUID = Guid.NewGuid().ToString();

            this.name = name;
            this.questManager = questManager;
            config = ConfigDatabase.instance.GetSection("quest", name);

            string gdsName = config.GetString("gds_complite", "");
            if (!string.IsNullOrEmpty(gdsName))
            {
                gdsName = PathUtils.GetPath(gdsName);
                machine = global::GoliathScriptMachine.ScriptMachine.Deserialize(gdsName);
                // The machine's context is looked up with the resolved path joined to the quest
                // name.
                machine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(gdsName+name));
            }

            header = TranslationsDataBase.GetString(config.GetString("header", ""), true);
            description = TranslationsDataBase.GetString(config.GetString("description", ""), true);

            string completeActionsRaw = config.GetString("completeAction", "");
            // A missing key gives null rather than an empty array, so callers of GetCompleteAction
            // have to handle null.
            completeActions = string.IsNullOrEmpty(completeActionsRaw) ? null : completeActionsRaw.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            reward = LoadReward() ?? new Item[0];
            owner = config.GetString("owner", "none");

            // Zero or below means no timer. A positive timer records the game time at
            // construction, which GetHeader uses.
            Timer = config.GetFloat("timer", -1);
            if (Timer > 0)
            {
                StartQuestTime = GameController.instance.gameTime;
            }

            poiId = config.GetString("poi_id", "");
            iconPath = config.GetString("icon", "data/textures/icons/poi/arrow.png");
            iconRadius = config.GetFloat("radius", 40);
            player = GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>();
            isOld = false;
        }

        public virtual void OnServiceStart()
        {

        }

        public virtual void DeselectQuest()
        {
            if (!string.IsNullOrEmpty(poiId))
            {
                GameController.Service<ArrowService>().Remove(poiId, iconPath);
            }
        }

        public virtual void Select()
        {
            if (!string.IsNullOrEmpty(poiId))
            {
                GameController.Service<ArrowService>().AddGuid(poiId, iconRadius, iconPath, true);
            }
        }

        public virtual Item[] LoadReward()
        {
            
            string[] rewardName = config.GetStringArray("rewardname");
            int[] rewardCount = config.GetIntArray("rewardcount");

            return null;
        }

        public Item[] GetRewards()
        {
            return reward;
        }

        public string GetName()
        {
            return name;
        }

        public string GetGuid()
        {
            return GUID;
        }

        public virtual string GetHeader()
        {
            
            float timer = Timer;
            if (timer > 0)
            {
                // Appends the elapsed game time since start, truncated to an integer. For example,
                // header "Escort" with 12.7 elapsed gives "Escort (12)".
                int i = (int)(Core.GameController.instance.gameTime - StartQuestTime);
                return header+ " ("+ i + ")";
            }
            else return header;
        }

        public virtual string GetDescription()
        {
            return description;
        }

        public virtual Quest[] GetObjectives()
        {
            return new Quest[] {this};
        }

        public virtual string GetObjectiveText()
        {
            return GetHeader();
        }

        public virtual bool ProcessEvent(QuestEvent qEvent)
        {
            return false;
        }

        public virtual void OnComplete()
        {
            Faild = false;
            if (machine != null)
            {
                machine.SetMeta("Entity", player.GetSlot(-1));
                machine.SetMeta("STATE", "QUEST_ONCOMPLITE");
                machine.Execute();
            }
            // Rewards come from the reward array, which Load may have replaced with saved values.
            for (int i = 0; i < reward.Length; i++)
            {
                GameController.Service<InventoryService>().AddItem(reward[i].Name, reward[i].Count);
            }
        }

        public virtual bool IsComplete()
        {
            if (machine != null && !CompliteFromGds)
            {
                machine.SetMeta("Entity", player.GetSlot(-1));
                machine.SetMeta("STATE", "QUEST_COMPLITE_CONDITION");
                // Once the machine returns a positive result, the flag stays set and the machine
                // is not run again.
                CompliteFromGds = machine.ExecuteResult() > 0;
            }
            return CompliteFromGds;
        }

        public virtual void Save(Hashtable dt)
        {
            // Names are stored under keys 0..n-1 and counts under keys n..2n-1, with n under
            // "count". Two rewards A×3 and B×1 give {0:A, 1:B, 2:3, 3:1, count:2}.
            Hashtable rewardSaver = new Hashtable();
            for (int i = 0; i < reward.Length; i++)
            {
                rewardSaver[i] = reward[i].Name;
                rewardSaver[i + reward.Length] = reward[i].Count;
            }
            rewardSaver["count"] = reward.Length;

            dt.Add("reward", rewardSaver);
            dt.Add("GUID", GUID);
            dt.Add("nativeWorldGUID", nativeWorldGUID);
        }

        public virtual void Load(Hashtable dt)
        {
            Hashtable rewardSaver = dt["reward"] as Hashtable;
            List<Item> reward = new List<Item>();

            // Reads back the layout written by Save. The casts expect the stored values to come
            // back as string and int.
            int count = (int) rewardSaver["count"];

            for (int i = 0; i < count; i++)
            {
                string name = (string) rewardSaver[i];
                int count1 = (int) rewardSaver[i + count];
                reward.Add(new Item(name, count1));
            }

            this.reward = reward.ToArray();
            GUID = (string)dt["GUID"];
            nativeWorldGUID = (string)dt["nativeWorldGUID"];
        }

        public virtual List<Quest> GetQuests()
        {
            List<Quest> quests = new List<Quest>();
            quests.Add(this);
            return quests;
        }

        public virtual string GetEventName()
        {
            return "";
        }

        public string[] GetCompleteAction()
        {
            return completeActions;
        }

        /// <summary>
        /// Equality and hash code use only the quest name, so two instances of the same config
        /// quest with different GUIDs count as equal in collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (((Quest)obj) == null)
            {
                return false;
            }
            else
            {
                return name == ((Quest)obj).name;
            }
        }

        public bool Equals(Quest p)
        {
            if (p == null)
            {
                return false;
            }
            else
            {
                return this.name == p.name;
            }
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }
    }
}
