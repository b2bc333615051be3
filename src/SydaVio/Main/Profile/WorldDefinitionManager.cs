namespace SydaVio.Main.Profile
{
    using SydaVio.Core;
    using SydaVio.Extensions;
    using SydaVio.Helpers;
    using SydaVio.Profile;
    using SydaVio.QuestSystem;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using UnityEngine;

    /// <summary>
    /// Утилита загрузки данных о структуре миров
    /// </summary>
    public static class WorldDefinitionManager
    {
        /// <summary>
        /// Список файлов с миров по порядку их обнаружения
        /// </summary>
        public static List<string> worldList = new List<string>();

        /// <summary>
        /// Список узлов, описывающий определённый мир
        /// </summary>
        public static List<XmlNode> worldNodes = new List<XmlNode>();

        /// <summary>
        /// Таблица связей между мирами
        /// </summary>
        public static Dictionary<string, List<string>> links = new Dictionary<string, List<string>>();

        /// <summary>
        /// Карта миров с их описанием
        /// </summary>
        public static Dictionary<string, WorldDescription> worldIndex = new Dictionary<string, WorldDescription>();

        /// <summary>
        /// Построить индекс миров в игре
        /// </summary>
        public static void BuildIndex()
        {
            // Top-level worlds get the uuid "0", "1", … in the order of the worlds/world nodes.
            // The same order fills worldNodes in Load, so numeric uuids double as worldNodes
            // indexes.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = new XmlDummyResolver();
            doc.Load(PathUtils.GetPath("data/config/worlds.xml"));
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("worlds/world");
            int curIndex = 0;
            foreach (XmlNode node in nodeList)
            {
                var filename = node.GetStringAttribute("file", "");
                WorldDescription wd = new WorldDescription(curIndex.ToString(), filename);
                wd.Create();

                // Dictionary.Add throws on a duplicate uuid. This method never clears worldIndex,
                // so it relies on Load clearing it first.
                worldIndex.Add(wd.GetUUID(), wd);
                curIndex++;
            }

            // пробежаться по подземельям
            var scanList = worldIndex.Keys.ToArray();
            // The keys are copied first because adding dungeon entries while enumerating
            // worldIndex.Keys would throw. Only top-level worlds are scanned, so dungeons found
            // inside dungeons get no entry.
            foreach(var item in scanList)
            {
                var dungeons = worldIndex[item].GetDungeons();
                foreach(var world in dungeons)
                {
                    // A dungeon's uuid is the GUID from its room data. It must not repeat another
                    // key, including a numeric top-level uuid, or Add throws.
                    WorldDescription dndesc = new WorldDescription(world.Key, world.Value);
                    dndesc.Create();
                    worldIndex.Add(dndesc.GetUUID(), dndesc);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown uuid, including before Load.
        /// </summary>
        public static WorldDescription GetWorldIndex(string uuid)
        {
            if(worldIndex.ContainsKey(uuid))
            {
                return worldIndex[uuid];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Получить индексы мирово, о которых не нужно сообщать игроку
        /// </summary>
        /// <returns></returns>
        public static int[] GetHiddenWorldIndexes()
        {
            List<int> result = new List<int>();
            for(int i = 0; i < worldNodes.Count; i++)
            {
                if (GetWorldHidden(i.ToString()))
                {
                    result.Add(i);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Получить данные о текущем мире
        /// </summary>
        /// <returns></returns>
        public static WorldDescription GetCurrentWorldDescription()
        {
            var uuid = GameController.instance.worldLoadInfo.uuid;
            if (worldIndex.ContainsKey(uuid))
            {
                return worldIndex[uuid];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Загрузить индекс
        /// </summary>
        public static void Load()
        {
            // When the cache file exists, the index comes only from that file and world and room
            // XML is not read for it. Changed world data shows up only after the file is gone.
            worldIndex.Clear();

            // adding cache index load
            string path = Path.Combine(UserProfileManager.GetInstance().GetCurrentProfile().GetDirectory(-1), "worldIndex.db");
            if (File.Exists(path))
            {
                var data = BinarySerializer.Deserialize(path) as List<System.Collections.Hashtable>;
                foreach(var item in data)
                {
                    WorldDescription wd = new WorldDescription(null, null);
                    wd.Load(item);
                    worldIndex.Add(wd.GetUUID(), wd);
                }
            }
            else
            {
                BuildIndex();
                // а сейчас запишем это в файл
                List<System.Collections.Hashtable> cacheData = new List<System.Collections.Hashtable>();
                foreach (var item in worldIndex)
                {
                    System.Collections.Hashtable data = new System.Collections.Hashtable();
                    item.Value.Save(data);
                    cacheData.Add(data);
                }
                BinarySerializer.Serialize(path, cacheData);
            }

            // worldList, worldNodes and links are rebuilt from worlds.xml on every Load, whether
            // or not the cache was used.
            worldList.Clear();
            worldNodes.Clear();
            links.Clear();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = new XmlDummyResolver();
            doc.Load(PathUtils.GetPath("data/config/worlds.xml"));
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("worlds/world");
            foreach (XmlNode node in nodeList)
            {
                var filename = node.GetStringAttribute("file", "");
                worldList.Add(filename);
                worldNodes.Add(node);
            }

            // The links text is a comma list of "a-b" pairs, stored in both directions. For
            // example, "0-1, 1-2" gives 0→{1}, 1→{0,2}, 2→{1}. A repeated pair is appended again.
            // A pair without '-' leaves e with one entry, so e[1] throws. A missing links node
            // throws here.
            string[] linkTable = doc.DocumentElement.SelectSingleNode("links").InnerText.Split(new char[]{ ','}, System.StringSplitOptions.RemoveEmptyEntries);
            foreach(var item in linkTable)
            {
                var it = item.Trim();
                if (!string.IsNullOrEmpty(it))
                {
                    string[] e = it.Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (!links.ContainsKey(e[0]))
                    {
                        links.Add(e[0], new List<string>() { e[1] });
                    }
                    else
                    {
                        links[e[0]].Add(e[1]);
                    }

                    if (!links.ContainsKey(e[1]))
                    {
                        links.Add(e[1], new List<string>() { e[0] });
                    }
                    else
                    {
                        links[e[1]].Add(e[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Узнать цену мира
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <returns></returns>
        public static int GetWorldPrice(string uuid)
        {
            // The uuid must be a non-negative integer string, because int.Parse throws otherwise.
            // An index past the end gives 0, the same as having no price node.
            int index = int.Parse(uuid);
            if (index >= worldNodes.Count)
            {
                return 0;
            }
            else
            {
                var node = worldNodes[index].SelectSingleNode("price");
                if(node == null)
                {
                    return 0;
                }
                else
                {
                    return int.Parse(node.InnerText);
                }
            }
        }

        /// <summary>
        /// Узнать, скрыт ли мир
        /// </summary>
        /// <param name="uuid">идентификатор</param>
        public static bool GetWorldHidden(string uuid)
        {
            // Only the exact text "true" marks a world as hidden.
            int index = int.Parse(uuid);
            if(index >= worldNodes.Count)
            {
                return false;
            }
            else
            {
                var nodeHidden = worldNodes[index].SelectSingleNode("isHidden");
                if(nodeHidden == null)
                {
                    return false;
                }
                else
                {
                    return nodeHidden.InnerText == "true";
                }
            }
        }

        /// <summary>
        /// Узнать цвет мира
        /// </summary>
        /// <param name="uuid">идентификатор</param>
        /// <returns>цвет мира</returns>
        public static Color GetWorldColor(string uuid)
        {
            int index = int.Parse(uuid);
            if (index >= worldNodes.Count)
            {
                return Color.white;
            }
            else
            {
                var node = worldNodes[index].SelectSingleNode("color");
                if (node == null)
                {
                    return Color.white;
                }
                else
                {
                    Color color = Color.white;
                    // ColorUtility accepts HTML color strings such as #RRGGBB or color names. The
                    // parse result is not checked, so the returned value is whatever the call
                    // wrote to color.
                    ColorUtility.TryParseHtmlString(node.InnerText, out color);
                    return color;
                }
            }
        }

        /// <summary>
        /// Узнать биом
        /// </summary>
        /// <param name="uuid">идентификатор</param>
        /// <returns>биом</returns>
        public static string GetWorldBiom(string uuid)
        {
            int index = int.Parse(uuid);
            if (index >= worldNodes.Count)
            {
                return "NONE";
            }
            else
            {
                var node = worldNodes[index].SelectSingleNode("biom");
                if (node == null)
                {
                    return "NONE";
                }
                else
                {
                    return node.InnerText;
                }
            }
        }

        /// <summary>
        /// Получить сведения о принадлежности мира к определённой фракции/группе
        /// </summary>
        /// <param name="uuid">идентификатор</param>
        /// <returns>фракция</returns>
        public static string GetWorldFraction(string uuid)
        {
            int index = int.Parse(uuid);
            // A negative or past-the-end index returns "NO", the same as a missing fraction node.
            if (index < 0 || index >= worldNodes.Count)
            {
                return "NO";
            }
            else
            {
                var node = worldNodes[index].SelectSingleNode("fraction");
                if (node == null)
                {
                    return "NO";
                }
                else
                {
                    return node.InnerText;
                }
            }
        }

        /// <summary>
        /// Проверить, известен ли мир
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns>истина, если игрок уже посетил мир</returns>
        public static bool IsWorldKnown(string uuid)
        {
            int index = int.Parse(uuid);
            if (index < 0 || index >= worldNodes.Count)
            {
                return false;
            }
            // A world counts as known if the current profile holds it or it is the world loaded
            // now.
            return UserProfileManager.GetInstance().GetCurrentProfile().GetWorldManager().HaveWorld(uuid) || GameController.instance.worldLoadInfo.uuid == uuid;
               
        }

        /// <summary>
        /// Узнать имя мира
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <returns></returns>
        public static string GetWorldName(string uuid)
        {
            int index = 0;
            // TryParse lets a non-numeric uuid, such as a dungeon GUID, return "_WORLD_UNKNOWN"
            // instead of throwing.
            if (int.TryParse(uuid, out index))
            {
                if (index < 0 || index >= worldNodes.Count)
                {
                    return "_WORLD_UNKNOWN";
                }

                var node = worldNodes[index].SelectSingleNode("name");
                if (node == null)
                {
                    return "_WORLD_UNKNOWN";
                }
                else
                {
                    return node.InnerText;
                }
            }
            else
            {
                return "_WORLD_UNKNOWN";
            }
        }

        /// <summary>
        /// Получить размер мира
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <returns></returns>
        public static float GetWorldSize(string uuid)
        {
            int index = int.Parse(uuid);
            if (index < 0 || index > worldNodes.Count - 1)
            {
                return 0;
            }

            var nodes = worldNodes[index].SelectNodes("rooms/room");
            // Size is the room count divided by 10, capped at 1. For example, 4 rooms give 0.4 and
            // 12 rooms give 1.
            return Mathf.Clamp01(nodes.Count / 10f);
        }

        /// <summary>
        /// Узнать, является ли идентификатор мира текущим
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <returns>истина - если мир текущий</returns>
        public static bool IsCurrentWorld(string uuid)
        {
            return GameController.instance.worldLoadInfo.uuid == uuid;
        }

        /// <summary>
        /// Есть ли во мире или его подземельях сюжетные пакеты
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <returns>истина, если есть хотя бы один файл</returns>
        public static bool IsHaveStoryForWorld(string uuid)
        {
            if (worldIndex.ContainsKey(uuid))
            {
                if (worldIndex[uuid].IsHaveStoryline())
                {
                    return true;
                }

                // заглянем в подземелья
                foreach (var world in worldIndex[uuid].GetDungeons())
                {
                    if (worldIndex[world.Key].IsHaveStoryline())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Получить идентификатор мира, где содержится сущность с определённым GUID
        /// </summary>
        /// <param name="guid">уникальный идентификатор сущности</param>
        /// <returns>идентификатор мира, где сущность расположена</returns>
        public static string GetWorldUuidWithGuid(string guid)
        {
            // Search order: the streamed current world first, then predefined GUIDs of every
            // world, then each world's saved local database. The first match wins.
            if (GameController.instance.streamController.IsGuidExists(guid))
            {
                return GameController.instance.worldLoadInfo.uuid;
            }

            // загляни в индекс в поисках этого GUIDa
            for (int i = 0; i < worldList.Count; i++)
            {
                // This assumes keys "0" to worldList.Count-1 exist in worldIndex. The cached index
                // and worlds.xml must agree on the world count, or the lookup throws.
                WorldDescription wsc = worldIndex[i.ToString()];
                if (wsc.IsHaveGuidPredefined(guid))
                {
                    return wsc.GetUUID();
                }

                // проверим подземелья
                foreach (var world in wsc.GetDungeons())
                {
                    if (worldIndex[world.Key].IsHaveGuidPredefined(guid))
                    {
                        // A match inside a dungeon reports the parent world's uuid, not the
                        // dungeon's.
                        return wsc.GetUUID();
                    }
                }
            }

            // восстанавливаемые объекты
            for (int i = 0; i < worldList.Count; i++)
            {
                WorldDescription wsc = worldIndex[i.ToString()];
                if (wsc.IsHaveGuidInLocalDatabase(guid))
                {
                    return wsc.GetUUID();
                }
                foreach (var world in wsc.GetDungeons())
                {
                    if (worldIndex[world.Key].IsHaveGuidInLocalDatabase(guid))
                    {
                        return wsc.GetUUID();
                    }
                }
            }

            // "-1" means the GUID was found nowhere.
            return "-1";
        }
    }

    /// <summary>
	/// Описание одного мира для индекса
	/// </summary>
    public class WorldDescription
    {
        /// <summary>
		/// Путь к файлу описания мира
		/// </summary>
        private string filename;

        /// <summary>
        /// Уникальный идентификатор мира
        /// </summary>
        private string uuid;

        /// <summary>
		/// Список GUIDов-сущностей, которые обнаружены в мире
		/// </summary>
        private List<string> guids = new List<string>();

        /// <summary>
        /// Список сюжетных цепочек, которые запускаются на определённом мире
        /// </summary>
        private List<string> storylines = new List<string>();

        /// <summary>
        /// Подземелья, которые могут быть в данном мире. Они всегда почти есть
        /// </summary>
        private Dictionary<string, string> dungeons = new Dictionary<string, string>();

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="uuid">идентификатор мира</param>
        /// <param name="filename">путь к файлу мира</param>
        public WorldDescription(string uuid, string filename)
        {
            this.filename = filename;
            this.uuid = uuid;
            
        }

        /// <summary>
		/// Загрузка всех ключей 
		/// </summary>
        public void Create()
        {
            // Results are appended without clearing. A second call duplicates guids and storylines
            // and throws on the first repeated dungeon key.
            BuildData();
        }

        /// <summary>
		/// Собрать данные по миру
		/// </summary>
        public void BuildData()
        {
            var worldDoc = new XmlDocument();
            worldDoc.XmlResolver = new XmlDummyResolver();
            // The filename is relative to PathUtils.GetPath. Each room node's inner text is itself
            // a room file path.
            worldDoc.Load(PathUtils.GetPath(filename));

            XmlNodeList rooms = worldDoc.DocumentElement.SelectNodes("rooms/room");
            foreach (XmlNode item in rooms)
            {
                BuildRoomData(item.InnerText);
            }
        }

        /// <summary>
		/// Построить данные по комнате
		/// </summary>
        /// <param name="filename">путь к файлу комнаты</param>
        public void BuildRoomData(string filename)
        {
            var roomDoc = new XmlDocument();
            roomDoc.XmlResolver = new XmlDummyResolver();
            roomDoc.Load(PathUtils.GetPath(filename));

            // ищем список историй
            XmlNodeList predata = roomDoc.DocumentElement.SelectNodes("point/prefab/data[@name='storylines']");
            foreach(XmlNode node in predata)
            {
                // Entries are not trimmed, so "a, b" stores " b" with its leading space.
                storylines.AddRange(node.InnerText.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            }

            XmlNodeList places = roomDoc.DocumentElement.SelectNodes("places/place");
            foreach (XmlNode item in places)
            {
                // A place without a tag adds an empty string to guids.
                guids.Add(item.GetStringAttribute("tag", ""));
            }

            predata = roomDoc.DocumentElement.SelectNodes("point/prefab/data[@name='GUID']");
            foreach (XmlNode item in predata)
            {
                guids.Add(item.InnerText);
            }

            predata = roomDoc.DocumentElement.SelectNodes("point/prefab/data[@name='world']");
            foreach(XmlNode item in predata)
            {
                // Every prefab carrying 'world' data must also carry 'GUID' data. Otherwise
                // InnerText is read from null. A GUID used by two dungeon prefabs makes Add throw.
                var node = item.ParentNode;
                var worldName = node.SelectSingleNode("data[@name='world']").InnerText;
                var worldId = node.SelectSingleNode("data[@name='GUID']").InnerText;
                // For example, world data "cave" maps to data/config/worlds/dungeons/cave.xml.
                dungeons.Add(worldId, "data/config/worlds/dungeons/" + worldName + ".xml");
            }
        }

        /// <summary>
		/// Загрузить информацию из хэша
		/// </summary>
        /// <param name="data">данные</param>
        public void Load(System.Collections.Hashtable data)
        {
            // A stored value of another type becomes null through the as-casts. The later lookups
            // then fail on null collections.
            uuid = data["uuid"] as string;
            guids = data["guids"] as List<string>;
            storylines = data["storylines"] as List<string>;
            dungeons = data["dungeons"] as Dictionary<string, string>;
            filename = data["filename"] as string;
        }

        /// <summary>
		/// Сохранить состояние в кэш
		/// </summary>
        /// <param name="data">данные</param>
        public void Save(System.Collections.Hashtable data)
        {
            // The live collections are stored, not copies. Changes made after Save also change the
            // hashtable contents.
            data["guids"] = guids;
            data["storylines"] = storylines;
            data["dungeons"] = dungeons;
            data["filename"] = filename;
            data["uuid"] = uuid;
        }

        /// <summary>
		/// Есть ли в предопределённом списке объекта сущность
		/// </summary>
        /// <param name="guid">идентификатор сущности</param>
        /// <returns>истина, если есть</returns>
        public bool IsHaveGuidPredefined(string guid)
        {
            if (guids.IndexOf(guid) > -1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
		/// Есть ли сущность в сохранённой локальной базе мира
		/// </summary>
        /// <param name="guid">идентификатор сущности</param>
        /// <returns>истина, если есть</returns>
        public bool IsHaveGuidInLocalDatabase(string guid)
        {
            // The local variable guids hides the field. This reads guids.db from the world's save
            // directory on every call. A world missing from the profile, or an unreadable file,
            // gives false.
            if (UserProfileManager.GetInstance().GetCurrentProfile().GetWorldManager().HaveWorld(uuid))
            {
                var item = UserProfileManager.GetInstance().GetCurrentProfile().GetWorldManager().GetByUUID(uuid);
                // теперь проверка на взорванные объекты
                var targetPath = UserProfileManager.GetInstance().GetCurrentProfile().GetWorldDirectory(item);
                var guids = BinarySerializer.DeserializeCompressed(Path.Combine(targetPath, "guids.db")) as List<string>;
                if (guids != null)
                {
                    if (guids.IndexOf(guid) > -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Есть ли ещё не завершённые истории в мире
        /// </summary>
        /// <returns></returns>
        public bool IsHaveStoryline()
        {
            // An empty storyline list gives false. One story not yet completed is enough for true.
            foreach (var item in storylines)
            {
                // если ещё есть какой-либо не пройденный сюжет для этого квеста
                if (!GameController.Service<QuestStoryManager>().IsStoryCompleted(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить подземелья, которые есть в мире
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDungeons()
        {
            // The live dictionary is returned, so callers that change it change this description
            // and anything saved from it.
            return this.dungeons;
        }

        /// <summary>
        /// Получить UUID мира
        /// </summary>
        /// <returns></returns>
        public string GetUUID()
        {
            return uuid;
        }
    }
}
