/*
 * Builds and tracks the player's base. At start it either rebuilds the base entities from a saved
 * hashtable or, if there is none, spawns them from an XML room template. Both paths place entities
 * relative to an anchor: the world's base placeholder, set at terrain height. Serialize writes
 * each entity's storage with its position made relative to that same anchor. The static
 * Deserialize only keeps the saved table, so it must create the service before OnServiceStart
 * consumes it. The shared entitys list feeds the lookup helpers, and the building queries forward
 * to PlayerBaseManager.
 */
using Apex.WorldGeometry;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.WorldGenerator.Containers;
using SydaVio.WorldGenerator.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.QuestSystem;
using SydaVio.Services.Base;
using SydaVio.Extensions.Components.Inventory;
namespace SydaVio.Services
{
	internal class PlayerBaseService : BaseService
	{
		public const string base_room_template = "data/config/rooms/base_template.xml";
		/// <summary>
		/// Live base entities. Both load paths replace this list, AddNewEntity appends to it, and
		/// Serialize writes it out by index.
		/// </summary>
		private List<BaseEntity> entitys = new List<BaseEntity>();
		/// <summary>
		/// Set by Deserialize and read once at start; Serialize replaces it with a fresh table on
		/// each save when bases are generated.
		/// </summary>
		public Hashtable data_save;
		/// <summary>
		/// On-base distance for the position checks and the ring radius in LockBasePath;
		/// LoadBaseRoom overwrites it from the template (0 if the attribute is absent).
		/// </summary>
		public float radius = 23f;
		public int baseLevel = 1;

		public override void OnServiceStart()
		{
			// Both conditions gate the saved path as well, so a save without the template file
			// restores nothing.
			if (File.Exists(PathUtils.GetPath(base_room_template)) && GameController.instance.worldFacade.worldConfig.generateBase)
			{
				if (data_save != null)
				{
					UIMap map = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>();
					baseLevel = (int) data_save["level"];
					entitys = new List<BaseEntity>();
					int count_base_objects = (int)data_save["count_base_objects"];
					for (int i = 0; i < count_base_objects; i++)
					{
						// Missing indices are skipped, so gaps in the saved keys are tolerated.
						if (data_save.ContainsKey("base_" + i))
						{
							SpaceStorage storage = data_save["base_" + i] as SpaceStorage;
							string entityName = data_save["base_entity_" + i] as string;
							// The placeholder's x/y map to world x/z; y starts at 50 only to probe
							// the terrain and is then replaced by the ground height.
							Vector3 position = new Vector3(GameController.instance.worldFacade.basePlaceHolder.x, 50f, GameController.instance.worldFacade.basePlaceHolder.y);
							float height = GameController.instance.worldFacade.GetHeight(position);
							position.y = height;
							// Saved positions are offsets from the anchor, e.g. anchor (100, 12,
							// 200) plus saved (3, 0, -4) gives (103, 12, 196).
							Vector3 offsetPos = position + storage.GetPosition();
							storage.SetPosition(offsetPos);
							// Created without loading so the saved storage, now in world space,
							// supplies its state on the next lines.
							BaseEntity entity = EntityFactory.CreateNoLoad(entityName, storage.GetPosition(),true);
							if (storage != null && entity != null)
							{
								entity.Load(storage);
								entitys.Add(entity);
								// Removes terrain detail within 5 units of the placed entity.
								TerrainGenerator.ClearDetailRuntime(entity.transform.position, 5f);
								string icon = GameController.instance.database.GetTable("prefabs").GetString(entity.name, "minimapicon", "");
								if (icon != "")
								{
									map.AddContentFromConfig(entity.name, offsetPos, entity.GUID);
								}
								// Both the object and its storage are registered under the entity
								// GUID with the stream controller.
								GameController.instance.streamController.AddHash(entity.GUID, entity.gameObject);
								GameController.instance.streamController.AddHash(entity.GUID, storage);
							}
						}
					}
				}
				else
				{
					LoadBaseRoom(base_room_template);
				}
			}
			// Runs whether or not a base was built.
			GameController.Service<QuestTracking>().UpdateTracking();
		}

		/// <summary>
		/// Walks the angle from 0.1° to 360° in 0.1° steps (3600 samples) and marks each grid cell
		/// on the circle of the given radius as permanently blocked; at radius 23 the samples are
		/// about 0.04 units apart, so each cell is hit many times.
		/// </summary>
		public void LockBasePath(Vector3 base_place){
			IGrid grid = GridManager.instance.GetGrid(base_place);
			float a = 0.1f;
			float num = 0f;
			while (num < 360f)
			{
				num += a;
				Cell cell = grid.GetCell(base_place + Quaternion.Euler(0f, num, 0f) * (Vector3.forward * radius));
				if (!cell.isPermanentlyBlocked)
				{
					cell.isPermanentlyBlocked = true;
				}
			}
		}
		/// <summary>
		/// Inverse of the saved load path: positions are stored minus the anchor, under "base_i",
		/// with the prefab name under "base_entity_i". With no entities, nothing is added under
		/// herobase_save; with bases disabled, the current data_save, possibly null, is passed
		/// through unchanged.
		/// </summary>
		public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			if (GameController.instance.worldFacade.worldConfig.generateBase)
			{
				data_save = new Hashtable();
				data_save.Add("level", baseLevel);
				data_save.Add("count_base_objects", entitys.Count);
				Vector3 position = new Vector3(GameController.instance.worldFacade.basePlaceHolder.x, 50f, GameController.instance.worldFacade.basePlaceHolder.y);
				float height = GameController.instance.worldFacade.GetHeight(position);
				position.y = height;
				for (int i = 0; i < entitys.Count; i++)
				{
					SpaceStorage space = new SpaceStorage();
					entitys[i].Save(space);
					Vector3 pos = space.GetPosition();
					space.SetPosition(pos - position);
					space.SetString("type", entitys[i].name);
					data_save.Add("base_entity_" + i.ToString(), entitys[i].name);
					data_save.Add("base_" + i.ToString(), space);
				}
				if(entitys.Count > 0)	data.Add("herobase_save", data_save);
			}
			else
			{
				data.Add("herobase_save", data_save);
			}
			
		}

		/// <summary>
		/// Leaves data_save null when the key is missing, which sends OnServiceStart down the
		/// template path.
		/// </summary>
		public static PlayerBaseService Deserialize(string directory, Hashtable data, Hashtable dtWorld)
		{
			PlayerBaseService service = new PlayerBaseService();
			if (data.ContainsKey("herobase_save"))
			{
				service.data_save = data["herobase_save"] as Hashtable;
			}
			return service;
		}

		public void AddNewEntity(BaseEntity entity)
		{
			entitys.Add(entity);
		}
		/// <summary>
		/// Case-insensitive match on the entity name; returns the first hit or null.
		/// </summary>
		public BaseEntity GetEntity(string name)
		{
			for(int i = 0;i<entitys.Count;i++)
			{
				if (entitys[i].name.ToLower() == name.ToLower())
					return entitys[i];
			}
			return null;
		}

		internal BaseEntity[] GetAllEntities()
		{
			return entitys.ToArray();
		}

		/// <summary>
		/// Exact type comparison, so instances of subclasses of T are not returned.
		/// </summary>
		internal T[] GetEntitys<T>() where T : GameEntity
		{
			List<T> rst = new List<T>();
			for (int i = 0; i < entitys.Count; i++)
			{
				if (entitys[i].GetType() == typeof(T))
					rst.Add(entitys[i] as T);
			}
			return rst.ToArray();
		}

		/// <summary>
		/// Spawns each object listed under the template's point node at anchor + (offset.x,
		/// yoffset, offset.y) and gives it a storage with rotation, type, GUID and tags. A failing
		/// entry is logged and skipped, and the loop continues. Returns the storages of the
		/// entities that were created.
		/// </summary>
		public List<SpaceStorage> LoadBaseRoom(string xmlPath)
		{
			UIMap map = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = new XmlDummyResolver();
			doc.Load(PathUtils.GetPath(xmlPath));
			string name = doc.DocumentElement.SelectSingleNode("name").InnerText;
			XmlNode pointDefinitions = doc.DocumentElement.SelectSingleNode("point");
			radius = pointDefinitions.GetFloatAttribute("radius", 0f);
			WorldPrefab prefabDefinitions = new WorldPrefab(pointDefinitions);
			List<WorldPrefab> scattering = prefabDefinitions.GetObjects();
			entitys = new List<BaseEntity>();
			List<SpaceStorage> spaceLayer = new List<SpaceStorage>();

			Vector3 position = new Vector3(GameController.instance.worldFacade.basePlaceHolder.x, 50f, GameController.instance.worldFacade.basePlaceHolder.y);
			float height = GameController.instance.worldFacade.GetHeight(position);
			position.y = height;
			for (int i = 0; i < scattering.Count; ++i)
			{
				Vector2 offset = scattering[i].GetOffset();
				float offsetY = 0f;
				if (scattering[i].GetData().ContainsKey("yoffset"))
				{
					// Parsed with float.Parse, which uses the current culture.
					offsetY = float.Parse(scattering[i].GetData()["yoffset"] as string);
				}
				Vector3 pos = position + new Vector3(offset.x, offsetY, offset.y);
				try
				{
					BaseEntity entity = EntityFactory.Create(scattering[i].GetName(), pos , true);
					if (entity != null)
					{
						Hashtable hashBig = new System.Collections.Hashtable();
						hashBig.Add("scatterData", scattering[i].GetData());

						SpaceStorage storage = EntityFactory.CreateStorage(scattering[i].GetName(), pos, hashBig);
						storage.SetRotation(scattering[i].GetRotation());
						storage.SetString("type", scattering[i].GetName());
						// A fresh random GUID unless the template entry supplies one.
						string GUID = Guid.NewGuid().ToString();
						if (scattering[i].GetData().ContainsKey("GUID"))
						{
							GUID = scattering[i].GetData()["GUID"] as string;
						}
						storage.SetString("GUID", GUID);
						// Tags come from the config section named by the prefab's
						// configTable/configSection (the section name defaults to the prefab
						// name); an empty array is used when either lookup fails.
						IniSectionAccessor section = ConfigDatabase.instance.GetSection("prefabs", scattering[i].GetName());
						if (section != null)
						{
							string configTable = section.GetString("configTable", "");
							string configSection = section.GetString("configSection", scattering[i].GetName());
							var conf = ConfigDatabase.instance.GetSection(configTable, configSection);
							if (conf == null)
							{
								storage.SetObject("tags", new string[] { });
							}
							else
							{
								// Lower-cased, split on commas, trimmed and emptied entries
								// dropped, e.g. " Wood, Stone,," gives ["wood", "stone"].
								storage.SetObject("tags", conf.GetString("tags", "").ToLower().Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray());
							}
						}
						else
						{
							storage.SetObject("tags", new string[] { });
						}

						if (scattering[i].GetData().ContainsKey("tags"))
						{
							string tags = scattering[i].GetData()["tags"] as string;
							var setTags = tags.ToLower().Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
							// Template tags come first, then config tags; duplicates are kept.
							setTags = setTags.Concat(storage.GetObject("tags") as string[]).ToArray();
							storage.SetObject("tags", setTags);
						}

						// Loaded only after the storage holds all its fields.
						entity.Load(storage);
						entitys.Add(entity);
						TerrainGenerator.ClearDetailRuntime(entity.transform.position,5f);
						spaceLayer.Add(storage);
						GameController.instance.streamController.AddHash(entity.GUID, entity.gameObject);
						GameController.instance.streamController.AddHash(entity.GUID, storage);
						string icon = GameController.instance.database.GetTable("prefabs").GetString(entity.name, "minimapicon", "");
						if (icon != "")
						{
							map.AddContentFromConfig(entity.name, pos, entity.GUID);
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e.Message);
					Debug.LogError(e.StackTrace);
				}
			}
			return spaceLayer;
		}

		internal Sprite GetIconForBuilding(string building)
		{
			return GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/base/" + building + ".png");
		}

		/// <summary>
		/// Uses the name of the next item in the sequence when GetNextItem(true) yields one,
		/// otherwise the first item's name.
		/// </summary>
		internal string GetTextName(string m_Recipe)
		{
			PlayerBaseSequence sequence = GameController.Service<PlayerBaseManager>().GetSequenceByName(m_Recipe);
			if (sequence.GetNextItem(true) != null) {
				return sequence.GetNextItem(true).name;
			} else {
				return sequence.GetFirstItem().name;
			}
		}

		internal int GetCount(string m_Recipe)
		{
			return  GameController.Service<PlayerBaseManager>().GetBuildingCount(m_Recipe);
		}

		internal int GetPossibleCount(string m_Recipe)
		{
			return GameController.Service<PlayerBaseManager>().GetAvailableCount(m_Recipe);
		}

		internal void Build(string p)
		{
			GameController.Service<PlayerBaseManager>().Build(p, true);
		}

		internal bool CanBuild(string p)
		{
			return GameController.Service<PlayerBaseManager>().CanBuild(p);
		}

		/// <summary>
		/// If GetNextItem(true) yields an item, its raw description is returned. If neither call
		/// yields one, the "_BUILDING_MAX" key is returned. Otherwise the localized description is
		/// returned with the required-level text.
		/// </summary>
		internal string GetTextDescription(string building)
		{
			PlayerBaseItem item = GameController.Service<PlayerBaseManager>().GetSequenceByName(building).GetNextItem(true);
			if (item == null) {
				item = GameController.Service<PlayerBaseManager>().GetSequenceByName(building).GetNextItem(false);
				if (item == null) {
					return "_BUILDING_MAX";
				} else {
					string text = "_BUILDING_REQUIRE_LEVEL".@_();
					string a = text;
					var arr = new IDictionary[] {
						new Dictionary<string,string>() { { "level", item.requirePlayerLevel.ToString() } }
					};
					string b = StringHelper.Template(a,arr);
					// Red when the required level is at or above the player's, e.g. required 5
					// with player level 5 is red.
					string color = (item.requirePlayerLevel >= GameController.instance.playerEntity.levelManager.GetLevel()) ? "red" : "white";
					return string.Format("{0}\n\n<color={2}>{1}</color>", item.description.@_(), b, color);
				}
			} else {
				return item.description;
			}
		}

		internal Item[] GetRequireItems(string building)
		{
			return GameController.Service<PlayerBaseManager>().GetCost(building);
		}

		internal int GetBaseLevel()
		{
			return baseLevel;
		}

		internal bool IsPlayerOnBase()
		{
			// The distance check is inclusive of the radius and is false whenever bases are
			// disabled.
			return GameController.instance.worldFacade.worldConfig.generateBase && Vector2.Distance(GameController.instance.playerEntity.GetPosition(), GameController.instance.worldFacade.basePlaceHolder) <= radius;
		}

		internal bool IsPositionOnBase(Vector3 position)
		{
			// Projects the world position onto x/z to compare with the placeholder.
			Vector2 pos = new Vector2(position.x, position.z);
			return GameController.instance.worldFacade.worldConfig.generateBase && Vector2.Distance(pos, GameController.instance.worldFacade.basePlaceHolder) <= radius;
		}

		internal bool IsContainItem(string p)
		{
			foreach (var item in entitys)
			{
				// Null entries are skipped; the match relies on each entity's CheckType.
				if(item != null && item.CheckType(p)){
					return true;
				}
			}
			return false;
		}

		internal void SetBaseLevel(int p)
		{
			// Kept only in memory until Serialize writes it under "level".
			baseLevel = p;
		}
	}
}
