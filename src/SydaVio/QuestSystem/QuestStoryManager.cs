/*
 * Loads every XML story file found under data/config/qstories into two parallel arrays, one of
 * story lines and one of names, and also keeps a list of separately loaded single quest packs. It
 * answers lookups by story name or pack id. Saving writes the whole manager with XmlSerializer
 * into the shared save table under "stories". Loading rebuilds it from those bytes and then lets
 * each story line and pack finish its own setup. Availability checks combine a story's next pack,
 * whether QuestStoryRunner is already running it, and optional per-world and per-person completion
 * limits. NPC queries read a comma-separated "storylines" entry from the scatter data of storages
 * tagged "npc".
 */
using UnityEngine;
using System.Collections;
using System;
using SydaVio.Services;
using System.Xml.Serialization;
using System.IO;

using SydaVio.Core;
using System.Linq;
using System.Collections.Generic;

using SydaVio.Main.QuestSystem;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Extensions;
using SydaVio.Main.Profile;
using SydaVio.Helpers;
using SydaVio.QuestSystem.Quests;
using SydaVio.Entities.Enemies;
using SydaVio.Achievements;



namespace SydaVio.QuestSystem {
	public class QuestStoryManager : BaseService {
		/// <summary>
		/// Parallel with storyNames: index i of both arrays comes from the same file, and GetStory
		/// relies on that pairing.
		/// </summary>
		[XmlArray("storyLines"),XmlArrayItem(typeof(QuestStoryLine))]
		public QuestStoryLine[]      storyLines;
		[XmlArray("storyNames"),XmlArrayItem(typeof(string))]
		public string[]	      storyNames;
		/// <summary>
		/// Packs added through LoadSinglePack that belong to no story line; GetPack searches them
		/// before any story line.
		/// </summary>
		[XmlArray("singlePacks"),XmlArrayItem(typeof(QuestPack))]
		public QuestPack[]  singlePacks;
		
		public override void Init(){
			base.Init();
			// Subfolders are searched too, but a story is named only by its file name without
			// extension, so two same-named files in different folders both load and GetStory
			// returns the first one in this order.
			string[] files = System.IO.Directory.GetFiles(PathUtils.GetPath("data/config/qstories"),"*.xml",SearchOption.AllDirectories);
			storyLines = new QuestStoryLine[files.Length];
			storyNames = new string[files.Length];
			for(int i = 0; i < files.Length; i++){
				string fName  = files[i];
				storyLines[i] = new QuestStoryLine(fName);
				storyNames[i] = Path.GetFileNameWithoutExtension(fName);
			}
			// Starts empty rather than null so LoadSinglePack can resize it and the loops over it
			// have something to iterate.
			singlePacks = new QuestPack[0];
		}

		public QuestPack LoadSinglePack(string filename){
			QuestPack p = new QuestPack(PathUtils.GetPath(filename), null);
			// Grows the array by one on each call with no duplicate check, so loading the same
			// file twice stores two packs and GetPack returns the earlier one.
			Array.Resize(ref singlePacks,singlePacks.Length+1);
			singlePacks[singlePacks.Length-1] = p;
			return p;
		}

		public QuestStoryLine GetStory(string story){
			// Exact, case-sensitive match; IndexOf gives -1 for an unknown name, which becomes
			// null.
			int index = Array.IndexOf(storyNames,story);
			if (index < 0)
				return null;
			return storyLines[index];
		}

		public QuestPack GetPack(string p){
			if (singlePacks!=null){
				foreach(var pack in singlePacks){
					if (pack.id == p)
						return pack;
				}
			}


			// Reached only when no single pack has the id; story lines are searched in file order
			// and the first match wins.
			foreach(var sl in storyLines){
				var pack = sl.GetPackById(p);
				if (pack!=null)
					return pack;
			}
			return null;
		}


		public override void Serialize(string directory, System.Collections.Hashtable data,System.Collections.Hashtable dtWorld){
			base.Serialize(directory, data,dtWorld);
			XmlSerializer xml = new XmlSerializer(typeof(QuestStoryManager));
			MemoryStream ms   = new MemoryStream();
			xml.Serialize(ms, this);
			// Stored as raw XML bytes; Deserialize reads back the same "stories" key.
			data["stories"] = ms.ToArray();
			ms.Close();
		}

		public static QuestStoryManager Deserialize(string directory, System.Collections.Hashtable dt, System.Collections.Hashtable dtWorld){
			XmlSerializer xml = new XmlSerializer(typeof(QuestStoryManager));
			byte[] store 	  = dt["stories"] as byte[];
			MemoryStream ms   = new MemoryStream(store);
			QuestStoryManager s = xml.Deserialize(ms) as QuestStoryManager;
			ms.Close();
			// XmlSerializer only fills the serialized arrays, so each story line and pack is given
			// its after-load setup here before the manager is returned.
			s.InitAfterDeserialize();
			return s;
		}

		private void InitAfterDeserialize(){
			foreach(var sl in storyLines){
				sl.InitAfterDeserialize();
			}

			foreach(var p in singlePacks){
				p.InitAfterDeserialize();
			}
		}

		public void MoveStory(QuestPack p){
			foreach(var s in storyLines){

				// Every story line containing a pack with this id is advanced, not just the first
				// one found.
				var pack = s.GetPackById(p.id);
				if (pack!=null)
					s.MoveStory();
			}
		}
		public bool IsStoryCompleted(string story)
		{
			QuestStoryLine QPStory = GameController.Service<QuestStoryManager>().GetStory(story);
			// An unknown story name gives false rather than an error.
			return QPStory != null && QPStory.IsStoryFinished();
		}

		public bool IsStoryAvailable(string story)
		{
			// Available means the story has a next pack that the runner is not already running; no
			// completion limits are checked here, unlike IsStoryAvailableForEntity.
			QuestStoryLine QPStory = GameController.Service<QuestStoryManager>().GetStory(story);
			if(QPStory != null)
			{
				QuestPack QPPack = QPStory.GetNextPack();
				if(QPPack != null && !GameController.Service<QuestStoryRunner>().IsRunning(QPPack))
				{
					return true;
				}
			}
			return false;
		}


		public string[] GetNPCGuidsWithActiveQuests() {
			List<string> entities = new List<string>();

			List<SpaceStorage> storages = GameController.instance.streamController.tagDatabase.GetStoragesByTag("npc");
			foreach(SpaceStorage ss in storages) {
				Hashtable scatterData  = ss.GetObject("scatterData") as Hashtable;
				if(scatterData.ContainsKey("storylines")) {
					// Empty entries are dropped, so "a,,b" yields "a" and "b"; surrounding spaces
					// stay part of the names.
					string[] lines = ((scatterData["storylines"] as String)).Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries).ToArray();
					foreach(var line in lines) {
						QuestStoryLine  QPStory = GameController.Service<QuestStoryManager>().GetStory(line);
						if(QPStory != null) {
							QuestPack QPPack = QPStory.GetNextPack();
							if(QPPack != null && !GameController.Service<QuestStoryRunner>().IsRunning(QPPack)) {
								entities.Add(ss.GetGUID());
								// Stops after the first available story, so each NPC's GUID is
								// added at most once.
								break;
							}
						}
					}
				}
			}

			return entities.ToArray();
		}


		public QuestStoryLine GetStoryForPack(QuestPack pack) {
			foreach(var sl in storyLines) {
				var QPPack = sl.GetPackById(pack.id);
				if(QPPack != null)
					return sl;
			}

			return null;
		}
		/// <summary>
		/// Lists every npc-tagged storage that has a storylines entry, whether or not any of its
		/// stories is available.
		/// </summary>
		public string[] GetNPCGuids() {
			List<string> entities = new List<string>();

			List<SpaceStorage> storages = GameController.instance.streamController.tagDatabase.GetStoragesByTag("npc");
			foreach(SpaceStorage ss in storages) {
				Hashtable scatterData  = ss.GetObject("scatterData") as Hashtable;
				if(scatterData.ContainsKey("storylines")) {
					entities.Add (ss.GetGUID());
				}
			}

			return entities.ToArray();
		}

		/// <summary>
		/// For each GUID returned, appends that NPC's story names to stories in the same order; the
		/// list is appended to, not cleared.
		/// </summary>
		public string[] GetNPCGuids(ref List<string[]> stories) {
			
			List<string> entities = new List<string>();

			List<SpaceStorage> storages = GameController.instance.streamController.tagDatabase.GetStoragesByTag("npc");
			foreach(SpaceStorage ss in storages) {
				Hashtable scatterData  = ss.GetObject("scatterData") as Hashtable;
				if(scatterData.ContainsKey("storylines")) {
					string[] lines = ((scatterData["storylines"] as String)).Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries).ToArray();
					entities.Add (ss.GetGUID());
					stories.Add (lines);
				}
			}
			return entities.ToArray();
		}
		internal bool IsStoryAvailableForEntity(string story, string guid,string worldGuid)
		{
			QuestStoryLine QPStory = GameController.Service<QuestStoryManager>().GetStory(story);
			if(QPStory != null)
			{
				// A negative limit means unlimited; otherwise the finished count must stay below
				// it. For example, with limitPerWorld 2 and two finishes on this world, 2 < 2
				// fails and the story is unavailable.
				if( 
					(QPStory.limitPerWorld<0 || GameController.Service<QuestStoryRunner>().GetStoryCountFinishedOnWorld(story,worldGuid) < QPStory.limitPerWorld )
					&&
					(QPStory.limitPerPerson<0 || GameController.Service<QuestStoryRunner>().GetStoryCountFinishedOnEntity(story,guid) < QPStory.limitPerPerson )
					)
				{
					QuestPack QPPack = QPStory.GetNextPack();
					if(QPPack != null && !GameController.Service<QuestStoryRunner>().IsRunning(QPPack))
					{
						return true;
					}
				}
			}
			return false;
		}


		public List<QuestPack> GetPossibleQuestPacks(GameEntity currentEntity)
		{
			
			// A missing storylines key gives an empty string, so no stories are checked and the
			// returned list is empty.
			string[] stories = currentEntity.config.GetString("storylines","").Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries).ToArray();
			List<QuestPack> packs = new List<QuestPack>();
			for (int i=0;i<stories.Length;i++)

			{
				QuestStoryLine QPStory = GameController.Service<QuestStoryManager>().GetStory(stories[i]);
				if(QPStory != null)
				{
					// Uses the same limit rules as IsStoryAvailableForEntity, with the current
					// world's uuid and this entity's GUID, and collects each qualifying next pack.
					int worldCount = GameController.Service<QuestStoryRunner>().GetStoryCountFinishedOnWorld(QPStory.name, GameController.instance.worldLoadInfo.uuid);
					int entityCount = GameController.Service<QuestStoryRunner>().GetStoryCountFinishedOnEntity(QPStory.name, currentEntity.GUID);
					if((QPStory.limitPerWorld<0 || QPStory.limitPerWorld > worldCount) &&
					(QPStory.limitPerPerson<0 || QPStory.limitPerPerson > entityCount ))
					{
						QuestPack QPPack = QPStory.GetNextPack();
						if(QPPack != null && !GameController.Service<QuestStoryRunner>().IsRunning(QPPack))
						{
							packs.Add(QPPack);
						}
					}
				}
			}
			return packs;
		}
	}

}
