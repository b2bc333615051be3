/*
 * Describes one step of a base building chain, read from a place element: its cost, its level
 * requirements and what applying it does. A build step spawns an entity of tag with the position,
 * rotation and scale of the world object found by guid. An upgrade step sends BaseUpgrade to every
 * base entity of that tag. Process applies the step and, in cost mode, then removes the cost
 * items. Affordability is checked separately by CheckRequirements and CheckCost, which
 * PlayerBaseManager.CanBuild combines.
 */
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace SydaVio.Services.Base
{
	[Serializable]
	public class PlayerBaseItem
	{
		[XmlAttribute("cost")]
		public string cost;

		[XmlAttribute("guid")]
		public string guid;

		[XmlAttribute("requireLevel")]
		public int requireLevel;

		[XmlAttribute("requirePlayerLevel")]
		public int requirePlayerLevel;

		[XmlAttribute("tag")]
		public string tag;

		[XmlAttribute("type")]
		public string type;

		[XmlAttribute("name")]
		public string name;

		[XmlAttribute("description")]
		public string description;

		[XmlAttribute("kvdata")]
		public string kvdata;

		public PlayerBaseItem()
		{ }

		public PlayerBaseItem(XmlNode node)
		{
			guid = node.GetStringAttribute("guid", string.Empty);
			cost = node.GetStringAttribute("cost", string.Empty);
			// Levels default to 0, meaning no requirement; a value that is not an integer makes
			// int.Parse throw.
			requireLevel = int.Parse(node.GetStringAttribute("requireLevel", "0"));
			requirePlayerLevel = int.Parse(node.GetStringAttribute("requirePlayerLevel", "0"));
			tag = node.GetStringAttribute("tag", string.Empty);
			// For any type other than build or upgrade, Process only charges the cost.
			type = node.GetStringAttribute("type", "build");
			name = node.GetStringAttribute("name", string.Empty);
			kvdata = node.GetStringAttribute("kvdata", string.Empty);
			description = node.InnerText;
        }

        public void Process(bool costMode = true)
		{
			if (type == "build")
				ProcessBuild(costMode);
			else if (type == "upgrade")
				ProcessUpgrade();

			if (costMode)
			{
                // Each cost entry is removed from the inventory in the order it appears in cost.
                Item[] items = GetCost();
                foreach (var item in items)
                {
                    GameController.Service<InventoryService>().RemoveItems(item.Name, item.Count);
                }
			}
		}

        /// <summary>
        /// kvdata holds key=value pairs separated by semicolons: hp=100;level=2 gives {hp: 100,
        /// level: 2}. Entries that do not split into exactly two parts, such as a=b=c or a=, are
        /// skipped, and a repeated key makes Hashtable.Add throw.
        /// </summary>
        private Hashtable ParseKvData()
        {
            Hashtable result = new Hashtable();

            string[] definitions = kvdata.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string definition in definitions)
            {
                string[] strings = definition.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (strings.Length == 2)
                    result.Add(strings[0], strings[1]);
            }
            return result;
        }

        private void ProcessBuild(bool costMode = true)
		{
			GameObject obj = GameController.instance.streamController.GetObjectByGUID(guid);

			if (obj != null)
			{
                BaseEntity entity = EntityFactory.Create(tag, obj.transform.position, true);
				// With kvdata, a storage built from the parsed pairs is loaded into the new
				// entity; without it, the entity keeps what EntityFactory.Create produced.
				if (entity != null && !string.IsNullOrEmpty(kvdata))
                    entity.Load(EntityFactory.CreateStorage(tag, obj.transform.position, ParseKvData(), null));
                if (entity != null)
                {
                    entity.transform.rotation = obj.transform.rotation;
                    entity.transform.localScale = obj.transform.localScale;
                    GameController.Service<PlayerBaseService>().AddNewEntity(entity);
					entity.SendMessage("OnBaseBuild", SendMessageOptions.DontRequireReceiver);
                    GameController.instance.streamController.AddHash(entity.GUID, entity.gameObject);

					if (GameController.Service<PlayerBaseService>().IsPlayerOnBase())
						GameController.Service<CutSceneService>().Show("showbuilding", entity.transform);

					// Clears terrain detail within 5 units of the building and fires a global
					// event named from the tag, so tag Barracks gives BUILDING_BARRACKS.
					WorldGenerator.Utils.TerrainGenerator.ClearDetailRuntime(entity.transform.position, 5.0f);
				    GlobalEvents.Execute("BUILDING_" + tag.ToUpper());

				} else Debug.LogError("Can not create entity: " + tag);
			} else
			    Debug.LogError("Object with guid not founded:" + guid);
		}

		private void ProcessUpgrade()
		{
			BaseEntity[] entities = GameController.Service<PlayerBaseService>().GetAllEntities();

            foreach (BaseEntity entity in entities)
			{
				// Only GameEntity instances whose CheckType accepts tag are upgraded; other base
				// entities are skipped.
				if (entity is GameEntity && (entity as GameEntity).CheckType(tag))
				{
                    entity.SendMessage("BaseUpgrade", SendMessageOptions.DontRequireReceiver);
					if (GameController.Service<PlayerBaseService>().IsPlayerOnBase())
                        GameController.Service<CutSceneService>().Show("showbuilding", entity.transform);
				}
			}
		}

		public bool CheckRequirements()
		{
			// Both minimums must be met; with the default 0, each check passes for any
			// non-negative level.
			bool flag1 = GameController.instance.playerEntity.levelManager.GetLevel() >= requirePlayerLevel;
			bool flag2 = GameController.Service<PlayerBaseService>().GetBaseLevel() >= requireLevel;
			return flag1 && flag2;
		}

		public Item[] GetCost()
		{
			// cost holds name:count pairs separated by commas: wood:10,stone:5 gives two Items. An
			// empty cost gives none, and an entry without a count makes tmp_value[1] throw.
			string[] tmp_cost_items = cost.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			Item[] items = new Item[tmp_cost_items.Length];
			for (int i = 0; i < tmp_cost_items.Length; i++)
			{
				string[] tmp_value = tmp_cost_items[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                items[i] = new Item(tmp_value[0], int.Parse(tmp_value[1]));
			}
			return items;
		}

		public bool CheckCost()
		{
			Item[] items = GetCost();
			for (int i = 0; i < items.Length; i++)
			{
                // Fails on the first item the inventory holds too few of. Duplicate names are
                // checked separately, not summed, so wood:5,wood:5 passes with only 5 wood.
                if (GameController.Service<InventoryService>().GetItemCount(items[i].Name) < items[i].Count)
                    return false;
			}

			return true;
		}
	}
}
