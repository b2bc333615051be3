/*
 * Represents one quest pack: a pack XML document plus two script machines. The condition machine
 * decides whether the pack may start, and the run machine carries it out. The run machine is
 * driven by setting the PACKSTATE meta to a stage name and executing it, so one script handles
 * phrase requests, start, run, finish and events. XmlAttribute fields are saved. The XmlNode
 * fields and the machines are rebuilt by Init, which the loading constructor calls directly and
 * InitAfterDeserialize calls after XML loading. Init also subscribes the pack to quest status
 * changes and death events, which reach the script only while the pack is started.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using SydaVio.Extensions;
using System.Collections.Generic;
using SydaVio.UI;
using UnityEngine;

namespace SydaVio.QuestSystem
{
	[System.Serializable]
	public class QuestPack
	{
		[XmlAttribute("condition")]
		public string condition;

		[XmlAttribute("run")]
		public string run;

		private ScriptMachine mConditionMachine;

		private ScriptMachine mRunMachine;

		[XmlAttribute("id")]
		public string id;

		/// <summary>
		/// The first owner added becomes owner_guid in both script contexts; later owners are only
		/// stored.
		/// </summary>
		[XmlAttribute("ownerId")]
		public string[] ownerIds;

		[XmlAttribute("ownerName")]
		public string ownerName;

        /// <summary>
        /// node is the pack's element in the story line file. Its OuterXml copy in xmlNode is the
        /// saved form, and Init rebuilds node from it.
        /// </summary>
        [XmlAttribute("node")]
        public string xmlNode;
        [XmlIgnore]
        public XmlNode node;

		[XmlAttribute("filename")]
		public string filename;

		[XmlIgnore]
		public XmlNode documentNode;

		[XmlAttribute("directoryName")]
		public string directoryName;

		[XmlAttribute("isPackStarted")]
		public bool isPackStarted;

        [XmlAttribute("isCompleted")]
        public bool isCompleted = false;

		/// <summary>
		/// Loads the pack file itself. The node argument's param children take precedence over the
		/// file's own params in GetValueFromPack.
		/// </summary>
		public QuestPack(string filename, XmlNode node)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = new Helpers.XmlDummyResolver();
			document.Load(filename);

			this.isPackStarted = false;
			string[] tmpSplit = Path.GetDirectoryName(filename).Split(new [] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
			this.directoryName = tmpSplit[tmpSplit.Length - 1];

			documentNode = document.DocumentElement;
			this.filename = filename;
			// If the file has no condition or run element, the scripts default to condition.gds
			// and run.gds in the pack's qpacks folder.
			if (document.DocumentElement.SelectSingleNode("condition") != null)
			{
				this.condition = document.DocumentElement.SelectSingleNode("condition").InnerText;
			}
			else
			{
				this.condition = "data/config/qpacks/" + this.directoryName + "/condition.gds";
			}

			if (document.DocumentElement.SelectSingleNode("run") != null)
			{
				this.run = document.DocumentElement.SelectSingleNode("run").InnerText;
			}
			else
			{
				this.run = "data/config/qpacks/" + directoryName + "/run.gds";
			}

			// A new GUID is made on each construction, so two loads of the same file get different
			// ids; the id is also part of each machine's context key.
			id = System.Guid.NewGuid().ToString();
			this.node = node;
            if (node != null)
            {
                xmlNode = node.OuterXml;
            } else
            {
                xmlNode = null;
            }
            ownerIds = new string[] { };
			Init();
		}

        public QuestPack()
        {
        }

        public void AddOwnerId(string id)
		{
			// Needs Init to have created the machines. owner_guid is set only for the first owner,
			// matching Init's use of ownerIds[0].
			if (ownerIds.Length == 0)
			{
				mRunMachine.globalContext["owner_guid"] = id;
				mConditionMachine.globalContext["owner_guid"] = id;
			}

			System.Array.Resize(ref ownerIds, ownerIds.Length + 1);
			ownerIds[ownerIds.Length-1] = id;
		}

		/// <summary>
		/// Returns null instead of throwing when idx is past the end, for example idx 0 on a pack
		/// with no owners.
		/// </summary>
		public string GetOwnerId(int idx = 0)
		{
			if (ownerIds.Length > idx)
			{
				return ownerIds[idx];
			}
			return null;
		}

		public bool HasOwnerId(string id)
		{
			return System.Array.IndexOf(ownerIds, id) > -1;
		}

        /// <summary>
        /// Overload that returns the position of id, or -1 if it is absent.
        /// </summary>
        public int GetOwnerId(string id)
        {
            return System.Array.IndexOf(ownerIds, id);
        }

		public string GetReward()
		{
			return GetValueFromPack("reward");
		}

		public string GetReputation()
		{
			return GetValueFromPack("reputation");
		}
		public void Init()
		{
			// Reloads the document only after deserialization, when documentNode is null but
			// filename was saved.
			if (documentNode == null && !string.IsNullOrEmpty(filename))
			{
				XmlDocument document = new XmlDocument();
                document.XmlResolver = new Helpers.XmlDummyResolver();
                // If the saved path no longer exists, the part after the first "qpacks" is rebuilt
                // through PathUtils. For example, C:/old/data/config/qpacks/intro/pack.xml splits
                // into two parts, Substring drops the leading slash to give intro/pack.xml, and
                // the result is data/config/qpacks/intro/pack.xml. A path with no "qpacks" yields
                // one part, and index 1 throws.
                if (!System.IO.File.Exists(filename))
                {
                    filename = filename.Split(new string[] { "qpacks" }, System.StringSplitOptions.RemoveEmptyEntries)[1];
                    filename = filename.Substring(1);
                    filename = PathUtils.GetPath("data/config/qpacks/" + filename);
                }
				document.Load(filename);
				documentNode = document.DocumentElement;
			}

            if (node == null && !string.IsNullOrEmpty(xmlNode))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = new Helpers.XmlDummyResolver();
                document.LoadXml(xmlNode);
                node = document.DocumentElement;
            }

			// Each machine's context is fetched under the script path plus the pack id, a key that
			// differs between packs sharing a script file.
			mConditionMachine = ScriptMachine.DeserializeLocal(condition);
			mConditionMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(condition+id));
			mConditionMachine.globalContext["pack_id"] = id;
			mConditionMachine.globalContext["pack_dir"] = directoryName;

			mRunMachine = ScriptMachine.DeserializeLocal(run);
			mRunMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(run + id));
			mRunMachine.globalContext["pack_id"] = id;
			mRunMachine.globalContext["pack_dir"] = directoryName;


			// The machines are private and are not saved, so owner_guid is restored here from the
			// saved owners.
			if (ownerIds.Length != 0)
			{
				mRunMachine.globalContext["owner_guid"] = ownerIds[0];
				mConditionMachine.globalContext["owner_guid"] = ownerIds[0];
			}

			GameController.Service<QuestSystem>().OnQuestStatusChanged += OnQuestStatusChanged;
			// Player and mech deaths reach the run script as PLAYER_DEAD and MECH_DEAD events
			// through RunEvent.
			GlobalEvents.AttachToEvent("PlayerDead", OnPlayerDead);
			GlobalEvents.AttachToEvent("MechDead", OnMechDead);
        }

        void OnPlayerDead(string event_name, object[] param)
        {
            RunEvent("PLAYER_DEAD");
        }

        void OnMechDead(string event_name, object[] param)
        {
            RunEvent("MECH_DEAD");
        }

        public string GetValueFromPack(string key)
		{
            // Looks for a param element with a matching key attribute, first in the story line's
            // pack element, then in the pack file, and returns null if neither has one.
            if (this.node != null)
            {
                XmlNode paramNode = this.node.SelectSingleNode("param[@key='" + key + "']");
                if (paramNode != null)
                    return paramNode.InnerText;
            }

            if (this.documentNode != null)
			{
				XmlNode paramNode = this.documentNode.SelectSingleNode("param[@key='"+key+"']");
				if (paramNode != null)
					return paramNode.InnerText;
			}

			return null;
		}

		public void Reset()
		{
			// Clears script state so the pack can start again. Meta and globals are wiped, pack_id
			// and pack_dir are restored, and owners are dropped, so owner_guid stays unset until
			// AddOwnerId.
			mRunMachine.metaData.Clear();
			mConditionMachine.metaData.Clear();

			mRunMachine.globalContext.Clear();
			mRunMachine.globalContext["pack_id"] = this.id;
			mRunMachine.globalContext["pack_dir"] = this.directoryName;

			mConditionMachine.globalContext.Clear();
			mConditionMachine.globalContext["pack_id"] = this.id;
			mConditionMachine.globalContext["pack_dir"] = this.directoryName;

			ownerIds = new string[] {};
			isPackStarted = false;
		}

		public bool CheckCondition()
		{
		    // Either debug setting bypasses the condition script; the second applies only while
		    // the G key is held.
		    if (ConfigDatabase.instance.GetSection("globalSettings", "global").GetBool("ignoreQuestPackConditions"))
		    {
                return true;
            }

            if (ConfigDatabase.instance.GetSection("globalSettings", "global").GetBool("gIgnoreQuestPackConditions") && Input.GetKey(KeyCode.G))
            {
                return true;
            }
            
			// The condition passes when the script's result is greater than zero.
			return mConditionMachine.ExecuteResult() > 0;
		}

		/// <summary>
		/// Для вызова во время инициализации диалога с EntityID = ownerId
		/// </summary>
		public string []GetPhrase(int ownerId)
		{
			// The script replies through meta. __result_phrase is cleared first so an earlier
			// call's phrase is not returned again. The result is [phrase, dialogue], and either
			// may be null.
			mRunMachine.SetMeta("OWNERID", ownerId);
			mRunMachine.SetMeta("__result_phrase", null);
			mRunMachine.SetMeta("PACKSTATE", "REQUESTPHRASE");
			mRunMachine.Execute();

			return new string[] { mRunMachine.GetMeta("__result_phrase") as string, mRunMachine.GetMeta("__result_dialogue") as string };
		}

		public void RunStart()
		{
			// isPackStarted must be set before events can arrive, because RunEvent drops them
			// otherwise.
			isPackStarted = true;
			mRunMachine.SetMeta("PACKSTATE", "RUNSTART");
			mRunMachine.Execute();
		}

		public void OnQuestStatusChanged(IQuestInterface quest)
		{
            // Only packs whose run script has stored a quest_id react, and only when that quest
            // contains the changed quest.
            if (mRunMachine != null && mRunMachine.globalContext.ContainsKey("quest_id"))
            {
                string qu_id = mRunMachine.globalContext["quest_id"];
                if (GameController.Service<QuestSystem>().GetQuestById(qu_id).Contain(quest.GetId()))
                {
                    // COMPLETED becomes QUEST_COMPLETED, and FAILED or TIMEOUT becomes
                    // QUEST_FAILURED; each carries the quest's tag as event data.
                    if (quest.GetStatus() == eQuestStatus.COMPLETED)
                    {
                        RunEvent("QUEST_COMPLETED", quest.GetTag());
                    }
                }
                if (GameController.Service<QuestSystem>().GetQuestById(qu_id).Contain(quest.GetId()))
                {
                    if (quest.GetStatus() == eQuestStatus.FAILED || quest.GetStatus() == eQuestStatus.TIMEOUT)
                    {
                        RunEvent("QUEST_FAILURED", quest.GetTag());
                    }
                }
            }
		}

        public void Run()
		{
			mRunMachine.SetMeta("PACKSTATE", "RUN");
			mRunMachine.Execute();
		}

		public void RunFinish()
		{
			// The finish stage runs before Reset, which clears the meta and globals the script
			// works with.
			mRunMachine.SetMeta("PACKSTATE", "RUNFINISH");
			mRunMachine.Execute();

			Reset();
		}

        public void RunExecute()
        {
            mRunMachine.SetMeta("PACKSTATE", "EXECUTE_PACK_BY_PHRASE");
            mRunMachine.Execute();
        }

        public void RunEvent(string ev, object data=null)
		{
			// Events that arrive before RunStart, or after RunFinish's Reset, are dropped.
			if (isPackStarted)
			{
				mRunMachine.SetMeta("PACKSTATE", "RUNEVENT");
				mRunMachine.SetMeta("PACKEVENT", ev);
				mRunMachine.SetMeta("PACKEVENTDATA", data);
				mRunMachine.Execute();
			}
		}

		internal void InitAfterDeserialize()
		{
			Init();
		}

		public Dictionary<string, string> GetValuesFromPack()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			// Pack file params are added first, so a key also found in the story line's pack
			// element takes that element's value, the same precedence as GetValueFromPack.
			if (this.documentNode != null)
			{
				foreach (XmlNode child in this.documentNode.ChildNodes)
				{
					if (child.Attributes != null && child.Attributes["key"] != null)
                        result[child.GetStringAttribute("key", "")] = child.InnerText;
				}
			}
            if (this.node != null)
            {
                foreach (XmlNode child in this.node.ChildNodes)
                {
                    if (child.Attributes != null && child.Attributes["key"] != null)
                        result[child.GetStringAttribute("key", "")] = child.InnerText;
                }
            }
			return result;
		}

		public void RemoveOwnerId(string guid)
		{
			// Removes only the first matching guid; owner_guid in the scripts is left unchanged.
			List<string> ownerIds = new List<string>(this.ownerIds);
			ownerIds.Remove(guid);
			this.ownerIds = ownerIds.ToArray();
		}

		public string GetQuestId()
		{
			// Returns whatever quest_id the run script stored, or null before Init or when none is
			// set.
			if (mRunMachine != null)
			{
				string result = null;
				if (mRunMachine.globalContext.TryGetValue("quest_id", out result))
				{
					return result;
				}
			}
			return null;
		}
	}
}
