/*
 * Loads the base building chains from data/config/base.xml and answers which buildings can be
 * built, what they cost and how many exist. Each item element becomes a PlayerBaseSequence.
 * Building by name advances that sequence and then reports a BUILDING event to the quest system.
 * The whole manager, including each sequence's currentIndex, is saved with XmlSerializer under the
 * playerbasemanager key and read back by the static Deserialize. A debug console page shows each
 * available building as a button that builds without charging the cost.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.QuestSystem;
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace SydaVio.Services.Base
{
	[Serializable]
	public class PlayerBaseManager : BaseService
	{
		
		[XmlArray("items")]
        [XmlArrayItem(typeof(PlayerBaseSequence))]
        public PlayerBaseSequence[] items;

		public PlayerBaseManager()
		{
		}

		public override void Init()
		{
			base.Init();

            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = new XmlDummyResolver();
            document.Load(PathUtils.GetPath("data/config/base.xml"));

			XmlNodeList sequenceNodes = document.DocumentElement.SelectNodes("item");
			items = new PlayerBaseSequence[sequenceNodes.Count];
			for (int i = 0; i < sequenceNodes.Count; i++)
			{
                items[i] = new PlayerBaseSequence(sequenceNodes[i]);
			}
		}

		public override void OnServiceStart()
		{
			base.OnServiceStart();

            MegaConsole.AddFunc("Player Base", DrawPlayerBaseGUI);
        }

        public int DrawPlayerBaseGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));

            // includeInvisible is true, so the debug page also lists hidden chains.
            string[] availableBuildings = GetAvailableBuildings(true);
            foreach (string building in availableBuildings)
            {
                if (GUILayout.Button(building))
                    Build(building, false);
            }

            GUILayout.EndVertical();
            return 0;
        }

        public PlayerBaseSequence GetSequenceByName(string id)
		{
            foreach (PlayerBaseSequence sequence in items)
			{
				// Names must match exactly and the first match wins, with null when none does.
				// Build, GetBuildingCount, GetAvailableCount and CanBuild use the result directly,
				// so an unknown name throws there.
				if (sequence.name == id)
					return sequence;
			}

			return null;
		}

		public void Build(string item, bool costMode = true)
		{
			GetSequenceByName(item).Process(costMode);

			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("BUILDING", item);
		}

        public Item[] GetCost(string item)
		{
			PlayerBaseSequence sequence = GetSequenceByName(item);
			if (sequence != null)
			{
				// Returns the next step's cost whether or not its requirements are met; a finished
				// chain or an unknown name gives an empty array.
				PlayerBaseItem itemParams = sequence.GetNextItem(false);
				if (itemParams != null)
				{
					return itemParams.GetCost();
				}
			}

			// lets return something
            return new Item[0];
		}

		public string[] GetAvailableBuildings(bool includeInvisible = false)
		{
			System.Collections.Generic.List<String> buildings = new System.Collections.Generic.List<String>();
			int baseLevel = GameController.Service<PlayerBaseService>().GetBaseLevel();

			foreach (PlayerBaseSequence sequence in items)
			{
				if (sequence.visible || includeInvisible)
				{
					// At base level 0, only a chain whose next step meets its requirements and
					// places MainBuildingEntity is offered. From level 1 on, every visible chain
					// is listed, including finished ones.
					if (baseLevel == 0)
					{
						if (sequence.GetNextItem(true) != null && sequence.GetNextItem(true).tag == "MainBuildingEntity")
							buildings.Add(sequence.name);
					}
					else
						buildings.Add(sequence.name);
				}
			}

			return buildings.ToArray();
		}

		public int GetBuildingCount(string building)
		{
			return GetSequenceByName(building).GetCurrentCount();
		}

		public int GetAvailableCount(string building)
		{
			return GetSequenceByName(building).GetCount();
		}

		public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			base.Serialize(directory, data, dtWorld);

			XmlSerializer serializer = new XmlSerializer(typeof(PlayerBaseManager));
			MemoryStream memoryStream = new MemoryStream();
			serializer.Serialize(memoryStream, this);
			// The bytes are stored under playerbasemanager, the key Deserialize reads.
			data["playerbasemanager"] = memoryStream.ToArray();
            memoryStream.Close();
		}

		public static PlayerBaseManager Deserialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(PlayerBaseManager));
			Byte[] strings = data["playerbasemanager"] as byte[];
			MemoryStream memoryStream = new MemoryStream(strings);
			PlayerBaseManager rhObjectSerializable = serializer.Deserialize(memoryStream) as PlayerBaseManager;
            memoryStream.Close();
            return rhObjectSerializable;
		}

		internal bool CanBuild(string p)
		{
			PlayerBaseItem item = GetSequenceByName(p).GetNextItem(true);
			if (item != null)
			{
				// Buildable only if a next step exists, its level requirements hold and the
				// inventory covers its cost.
				return item.CheckRequirements() && item.CheckCost();
			}

			return false;
		}
	}
}
