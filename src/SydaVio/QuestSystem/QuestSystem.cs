/*
 * Runs the player's quest list as a service. It registers quests, forwards game events to running
 * quests, and updates running quests on a fixed timer. At most one quest is tracked, held as its
 * index in the list. A status change raises the global QUEST_STATUS_CHANGED event and the
 * OnQuestStatusChanged event; for completed quests it also notifies AchievementService. Saving
 * stores each quest's own table plus the tracking index. Loading rebuilds each quest from its
 * saved class name through CodeLoader and Activator. TrackQuest ignores calls until OnServiceStart
 * has run, and OnServiceStart then re-applies the loaded tracking index.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using SydaVio.Extensions;
using System;
using SydaVio.Achievements;
using System.Collections;
using System.Linq;
using SydaVio.Main.Helpers;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Main.Profile;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Entities.Enemies;

using System.IO;
using System.Xml;
using SydaVio.Helpers;



using SydaVio.Zentevel.WorldStream;
using SydaVio.WorldGenerator;
using SydaVio.Main.QuestSystem;

namespace SydaVio.QuestSystem {
	public class QuestSystem : BaseService {
		public delegate void QuestStatusChanged (IQuestInterface quest);
		public delegate void QuestInfoChanged   (IQuestInterface quest);
		public delegate void QuestAddedDelegate (IQuestInterface quest);
		public delegate void QuestLoadedDelegate(IQuestInterface quest);
		
		public event QuestStatusChanged OnQuestStatusChanged;
		public event QuestInfoChanged OnQuestInfoChanged;
		public event QuestAddedDelegate OnQuestAdded;
		public event QuestLoadedDelegate OnQuestLoaded;
		
		
		/// <summary>
		/// The tracked quest is kept as an index into this list rather than as a reference, and
		/// that index is what Save writes out.
		/// </summary>
		private List<IQuestInterface> questList;
		
		/// <summary>
		/// Seconds between batched Update passes over running quests.
		/// </summary>
		private float questUpdateInterval = 0.3f;
		private float currentInterval;
		/// <summary>
		/// -1 means no quest is tracked.
		/// </summary>
		private int currentTrackingId = -1;
		/// <summary>
		/// Set in OnServiceStart; until then TrackQuest returns without tracking anything.
		/// </summary>
		private bool isServiceStarted = false;
		
		public QuestSystem(){
			this.questList = new List<IQuestInterface>();
			this.currentInterval = questUpdateInterval;
			
			MegaConsole.AddFunc("Quest System",delegate {
				GUILayout.BeginVertical(GUILayout.Width(150));
				if(GUILayout.Button("Complete current objective (Ctrl + J)")) {
					CompleteCurrentObjectiveCheat();
				}
				if( GUILayout.Button("Teleport to current tracking (J)")) {
					Vector3 pos = GameController.Service<QuestTracking>().GetCurrentTrackingPosition(false);
					GameController.instance.playerEntity.Teleport(pos);
				}
				GUILayout.EndVertical();
				return 0;
			}, null);
		}

		/// <summary>
		/// Completes only the first RUNNING objective, in objective order, of the tracked quest;
		/// does nothing when no quest is tracked or no objective is running.
		/// </summary>
		public void CompleteCurrentObjectiveCheat() {
			var currentQuest = GetTrackingQuest();
			if(currentQuest != null) {
				var objectives = currentQuest.GetObjectives();
				if(objectives.Length > 0) {
					for(int i = 0; i < objectives.Length; i++) {
						if(objectives[i].GetStatus() == eQuestStatus.RUNNING) {
							objectives[i].Complete();
							break;
						}
					}
				}
			}
		}
		
		public void OnInfoChanged(IQuestInterface questInterface){
			if (OnQuestInfoChanged!=null)
				OnQuestInfoChanged(questInterface);
		}
		
		public override void OnServiceStart(){
			base.OnServiceStart();
			this.isServiceStarted = true;
			//Trigger on start
			for(int i = 0; i < questList.Count; i++){
				questList[i].OnSystemStart();
			}
			//Track quest by index
			if(currentTrackingId > -1) {
				// Re-applies a tracking index restored by Load, now that isServiceStarted lets
				// TrackQuest act.
				TrackQuest(questList[currentTrackingId]);
			}
		}
		
		public IEnumerable<IQuestInterface> GetRunningQuests() {
			// Lazily filtered, so statuses are read when the result is enumerated, not when this
			// is called.
			return questList.Where(x => x.GetStatus() == eQuestStatus.RUNNING);
		}
		
		public List<IQuestInterface> GetQuests() {
			// Returns the live list itself, so changes through it affect tracking indices and
			// updates.
			return this.questList;
		}
		
		public void TrackQuest(string id) {
			var quest = GetQuestById(id);
			if(quest != null) {
				TrackQuest(quest);
			}
		}
		
		public void TrackQuest(IQuestInterface quest) {
			if(!isServiceStarted) return;
			// Clears the previous quest's tracking in QuestTracking before the new one is set.
			UntrackQuest();
			
			// A quest that is not in the list gives -1, leaving nothing tracked.
			currentTrackingId = questList.IndexOf(quest);
			if(currentTrackingId > -1) {
				GameController.Service<QuestTracking>().Track(questList[currentTrackingId]);
			}
		}
		
		public void TrackNextQuest() {
			// Scans from the end, so the most recently added running quest is chosen; if none is
			// running, nothing changes.
			for(int i = questList.Count - 1; i > -1; i--) {
				if(questList[i].GetStatus() == eQuestStatus.RUNNING) {
					TrackQuest(questList[i]);
					return;
				}
			}
			//No more tracking icons
		}
		
		public void UntrackQuest() {
			if(currentTrackingId > -1) {
				GameController.Service<QuestTracking>().Untrack(questList[currentTrackingId]);
				currentTrackingId = -1;
			}
		}
		
		public void RegisterQuest(IQuestInterface quest){
			questList.Add(quest);
			if (OnQuestAdded!=null)
				OnQuestAdded(quest);

			if (OnQuestStatusChanged!=null)
				OnQuestStatusChanged(quest);

			// Listeners hear about the quest before its own OnQuestStart runs.
			quest.OnQuestStart();
		}
		
		public List<IQuestInterface> GetQuestsByWorldId(string worldId) {
			List<IQuestInterface> quests = new List<IQuestInterface>();

			for(int i = 0; i < questList.Count; i++) {
				if(questList[i].GetStatus() == eQuestStatus.RUNNING) {
					QuestTrackingTarget[] target = questList[i].GetTrackingTarget();
					// Only the first tracking target's world id is compared.
					if(target[0].GetWorldId() == worldId) {
						quests.Add(questList[i]);
					}
				}
			}

			return quests;
		}
		
		
		public IQuestInterface GetQuestById(string id) {
			for(int i = 0; i < questList.Count; i++) {
				if(questList[i].GetId() == id) {
					return questList[i];
				}
			}
			return null;
		}
		
		public void ProcessEvent(string eventName,params string[] parameters){
			ProcessEvent(new QuestSystemEvent(eventName,parameters));
		}
		
		public void ProcessEvent (QuestSystemEvent ev){
			for(int i = 0; i < questList.Count; i++){
				if (questList[i].GetStatus() == eQuestStatus.RUNNING){
					// A quest returns true from ProcessEvent when the event changed it; only then
					// are status notifications sent.
					if(questList[i].ProcessEvent(ev)) {
						OnStatusChanged(questList[i]);
					}
				}
			}
		}
		
		public override bool NeedUpdate ()
		{
			return true;
		}
		
		public void CompleteQuest(string name){
			// Sends the name as the only parameter to every running quest; whether a quest
			// completes depends on its own event handling.
			QuestSystemEvent ev = new QuestSystemEvent("FORCE_COMPLETE_QUEST",new string[]{name});
			ProcessEvent(ev);
		}
		
		public void OnStatusChanged(IQuestInterface quest){
			
			GlobalEvents.Execute("QUEST_STATUS_CHANGED", new object[]{quest});

			// The achievement event is raised inside this subscriber check, so it is sent only
			// when OnQuestStatusChanged has at least one subscriber.
			if (OnQuestStatusChanged!=null){
				OnQuestStatusChanged(quest);
				//Take achievement
				if (quest!=null && quest.GetStatus()==eQuestStatus.COMPLETED){
					GameController.Service<AchievementService>().ProcessEvent("QUEST_COMPLETED",new object[]{quest.GetTag()});
				}
			}
		}
		
		/// <summary>
		/// Updates all running quests immediately
		/// </summary>
		public void ForceUpdate(){
			//only update with running quests
			for (int i = 0; i < questList.Count; i++){
				if (questList[i].GetStatus() == eQuestStatus.RUNNING){
					questList[i].Update();
				}
			}
		}
		
		public override void Update () {
			// Countdown timer: at 60 frames per second and a 0.3 s interval, running quests update
			// about every 18 frames. Any overshoot below zero is discarded when the timer resets.
			currentInterval -= Time.deltaTime;
			if (currentInterval < 0){
				//only update with running quests
				for (int i = 0; i < questList.Count; i++){
					if (questList[i].GetStatus() == eQuestStatus.RUNNING){
						questList[i].Update();
					}

				}
				currentInterval = questUpdateInterval;
			}
		}
		
		public override void Serialize (string directory, Hashtable data,Hashtable dtWorld)
		{
			Hashtable dt = new Hashtable();
			this.Save(dt);
			
			// Hashtable.Add throws if "questSystem" is already in the table.
			data.Add("questSystem", dt);
		}
		
		public void Save(Hashtable dt) {
			Hashtable[] quests = new Hashtable[questList.Count];
			for(int i = 0; i < questList.Count; i++) {
				Hashtable quest = new Hashtable();
				questList[i].Serialize(quest);
				quests[i] = quest;
			}
			dt["quests"] = quests;
			// Stored as a boxed int; Load unboxes it with an (int) cast.
			dt["currentTrackingId"] = this.currentTrackingId;
		}
		
		public static QuestSystem Deserialize (string directory, Hashtable data,Hashtable dtWorld)
		{
			// Going through the constructor also registers the debug console panel again.
			QuestSystem system = new QuestSystem();
			system.Load(data["questSystem"] as Hashtable);
			
			return system;
		}
		
		public void Load(Hashtable dt) {
			Hashtable[] quests = dt["quests"] as Hashtable[];
			currentTrackingId = (int) dt["currentTrackingId"];
			for(int i = 0; i < quests.Length; i++) {
				Hashtable quest = quests[i];
				string type = quest["type"] as string;
				// Each saved quest table must hold its class name under "type", and that class
				// needs a constructor taking this QuestSystem.
				System.Type loadType = CodeLoader.instance.LoadClass(type);
				IQuestInterface questInterface = System.Activator.CreateInstance(loadType,new object[]{this}) as IQuestInterface;
				// A created type that is not an IQuestInterface is skipped.
				if(questInterface == null){
					continue;
				}
				questInterface.Deserialize(quest);
				// Loaded quests are appended directly, without RegisterQuest's events or
				// OnQuestStart; only OnQuestLoaded is raised.
				questList.Add(questInterface);
				
				
				//Trigger OnLoad
				if (OnQuestLoaded!=null)
					OnQuestLoaded(questInterface);
				
			}
		}
		
		public IQuestInterface DeserializeXMLTemplate(string xmlPath, Dictionary<string, string> globalContext = null)
		{
			string xml_text = File.ReadAllText(PathUtils.GetPath(xmlPath));
			if(globalContext != null)
			{
				// Substitution happens on the raw text before parsing, so the context values
				// become part of the XML markup.
				xml_text = StringHelper.Template(xml_text, globalContext);
				
			}
			XmlDocument doc = new XmlDocument();

			// Avoid Xxe
			// https://en.wikipedia.org/wiki/XML_External_Entity_attack
			doc.XmlResolver = new XmlDummyResolver();

			doc.LoadXml(xml_text);
			

			// The quest node is the first child of the document's first node, and its "class"
			// attribute names the type to create.
			XmlNode node = doc.ChildNodes[0].ChildNodes[0];
			string type = node.Attributes["class"].InnerText;

			System.Type loadType = CodeLoader.instance.LoadClass(type);
			IQuestInterface questInterface = System.Activator.CreateInstance(loadType, new object[] { this }) as IQuestInterface;

			// The quest is returned without being added to questList; RegisterQuest does that.
			questInterface.DeserializeXML(node);

			return questInterface;
		}

		
		
		public bool IsTracking(string id) {
			if(currentTrackingId < 0)
				return false;
			return questList[currentTrackingId].GetId() == id;
		}
		
		public bool IsTracking(IQuestInterface questInterface){
			if(currentTrackingId < 0)
				return false;
			return questList[currentTrackingId] == questInterface;
		}
		
		public IQuestInterface GetTrackingQuest() {
			if(currentTrackingId < 0)
				return null;
			return questList[currentTrackingId];
		}

		public IQuestInterface[] GetQuestsByTag(string tag) {
			List<IQuestInterface> result = new List<IQuestInterface>();

			foreach(IQuestInterface questEntry in questList) {
				// Each quest searches itself for matches; the results are joined in list order.
				IQuestInterface[] tagQuestresult = questEntry.FindQuestsWithTag(tag);
				result.AddRange(tagQuestresult);
			}
			return result.ToArray();
		}

		public IQuestInterface GetQuestByTag(string tag) {

			foreach(IQuestInterface questEntry in questList) {
				// Returns the first match in list order, or null.
				IQuestInterface tagQuestresult = questEntry.FindQuestWithTag(tag);
				if(tagQuestresult != null) {
					return tagQuestresult;
				}
			}
			return null;
		}
	}
}
