/*
 * Reads one room description from an XML file and keeps its parsed parts for the world generator.
 * The constructor does all of the loading at once. Root attributes give the texture, rotation and
 * priority. Child elements give mask and detail textures, name, group, colour-lookup settings,
 * prefabs, places, shelters, navigation points, the point prefab and lighting phases. Getters
 * return these values, and path helpers build sibling file names for tiles, detail maps, detail
 * sets and the heightmap from the XML path. Two methods draw random values: one turns prefab
 * distributions into an object count for an area, the other picks a prefab weighted by its value.
 */
using System;
using System.IO;

using UnityEngine;
using System.Xml;
using SydaVio.NewScattering;
using System.Runtime.Serialization.Formatters.Binary;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.WorldGenerator.Containers;
using Voronoi;
using SydaVio.Extensions;
using SydaVio.Core;
using SydaVio.Main.Services.NavService.Data;

namespace SydaVio.WorldGenerator.Containers
{
	public class WorldRoom
	{
		private string m_Name;
		private string m_Group;
        public string[] m_MaskTextures;
        public string[] m_DetailTextures;

        private string m_LutTexture;
        private float m_LutValue;

		private WorldPrefab[] m_Prefabs;
        private WorldPrefab m_Point;

        private string m_RoomTexture;

        public XmlNodeList xmlNodeLighting;

        private string m_XmlPath;

		private sWorldPlace[] m_Places;
        private sWorldShelter[] m_Shelters;

        public XmlNode roomNode;
        public ArrowNavPoint[] arrowNavPoints;
        public int m_Priority = 0;

        public int m_DefaultRotation = 0;

		/// <summary>
		/// roomNode is kept only so that GetPriority can let a layout grid override the file's own
		/// priority, and it may be null. The name and group elements are required, because their
		/// InnerText is read straight from SelectSingleNode and a missing one throws a
		/// NullReferenceException.
		/// </summary>
		public WorldRoom(string xmlPath, XmlNode roomNode = null)
        {
            this.roomNode = roomNode;
            m_XmlPath = xmlPath;

            XmlDocument xml = new XmlDocument();
            // External resources referenced by the file are resolved through XmlDummyResolver
            // instead of the default resolver.
            xml.XmlResolver = new XmlDummyResolver();
            xml.Load(xmlPath.GetPath());

            if (xml.DocumentElement.HasAttribute("texture"))
            {
                m_RoomTexture = xml.DocumentElement.Attributes["texture"].Value;
            }

            // Rotation is read as a float and rounded to the nearest integer, so 89.6 becomes 90;
            // it is later handed to the point prefab.
            m_DefaultRotation = Mathf.RoundToInt(xml.DocumentElement.GetFloatAttribute("rotation", 0f));

            // Parsing masks
            XmlNodeList masks = xml.DocumentElement.SelectNodes("masks//mask");
            // masks//mask matches mask elements at any depth under masks, in document order, and
            // each entry's position becomes its tile number in GetMaskTiles. A mask without a
            // texture attribute stores an empty string, so indices stay aligned.
            m_MaskTextures = new string[masks.Count];

            for(int i = 0; i < masks.Count; i++)
            {
                m_MaskTextures[i] = masks[i].GetStringAttribute("texture", "");
            }

            // Parsing details
            XmlNodeList details = xml.DocumentElement.SelectNodes("details//detail");
            // Detail order matters here too: index i is the number used by both GetDetailTiles and
            // GetDetailSets.
            m_DetailTextures = new string[details.Count];

            for(int i = 0; i < details.Count; i++)
            {
                m_DetailTextures[i] = details[i].GetStringAttribute("texture", "");
            }

            m_Name	= xml.DocumentElement.SelectSingleNode("name" ).InnerText;
			m_Group	= xml.DocumentElement.SelectSingleNode("group").InnerText;
            
            XmlNode XmlNodeLut = xml.DocumentElement.SelectSingleNode("lut");

            // Without a lut element the room falls back to a fixed texture path with strength 0.5.
            // With one, the element text is the texture, and its value attribute defaults to 0.5.
            if(XmlNodeLut == null)
            {
                m_LutTexture = "data/textures/lut/normal.png";
                m_LutValue = 0.5f;
            }
            else
            {
                m_LutTexture = XmlNodeLut.InnerText;
                m_LutValue = XmlNodeLut.GetFloatAttribute("value", 0.5f);
            }

            // Parsing prefabs
            XmlNodeList prefabs = xml.DocumentElement.SelectNodes("prefabs/prefab");
			// Prefab order is preserved because GetPrefab walks this array front to back when
			// choosing.
			this.m_Prefabs = new WorldPrefab[prefabs.Count];

			for(int i = 0; i < this.m_Prefabs.Length; i ++)
			{
				this.m_Prefabs[i] = new WorldPrefab(prefabs[i]);
			}

            // Parsing places
            XmlNodeList places = xml.DocumentElement.SelectNodes("places/place");
            m_Places = new sWorldPlace[places.Count];

            for (int i = 0; i < m_Places.Length; i++)
            {
                // A place missing its tag or coordinates gets an empty tag or 0, so a bare place
                // element lands at (0, 0).
                m_Places[i] = new sWorldPlace(
                    places[i].GetStringAttribute("tag", ""),
        			new Vector2(
        				places[i].GetFloatAttribute("x", 0f),
                        places[i].GetFloatAttribute("y", 0f)
                    )
                );
            }

            // Parsing shelters
            XmlNodeList shelters = xml.DocumentElement.SelectNodes("shelters/shelter");
            m_Shelters = new sWorldShelter[shelters.Count];

            for (int i = 0; i < m_Shelters.Length; i++) 
            {
                // Shelters follow the same defaults as places, and a missing radius becomes 0.
                m_Shelters[i] = new sWorldShelter(
                    shelters[i].GetStringAttribute("tag", ""), 
                    new Vector2(
                        shelters[i].GetFloatAttribute("x", 0f),
                        shelters[i].GetFloatAttribute("y", 0f)
                    ),
                    shelters[i].GetFloatAttribute("radius", 0f)
                );
            }

            // Parsing navpoints
            XmlNodeList navpoints = xml.DocumentElement.SelectNodes("navigation/navpoint");
            arrowNavPoints = new ArrowNavPoint[navpoints.Count];

            for(int i = 0; i < navpoints.Count; i ++)
            {
                // Unlike places and shelters, every navpoint must carry id, x, y and portal, and
                // every link must carry an id; otherwise GetNamedItem returns null and the Value
                // access throws. Coordinates parse with the invariant culture, so "1.5" reads the
                // same on any locale, and portal must be "true" or "false" in any letter case for
                // bool.Parse.
                string id = navpoints[i].Attributes.GetNamedItem("id").Value;
                string x = navpoints[i].Attributes.GetNamedItem("x").Value;
                string y = navpoints[i].Attributes.GetNamedItem("y").Value;
                string portal = navpoints[i].Attributes.GetNamedItem("portal").Value;

                XmlNodeList links = navpoints[i].SelectNodes("link");
                string[] connects = new string[links.Count];

                for(int a = 0; a < links.Count; a ++)
                {
                    connects[a] = links[a].Attributes.GetNamedItem("id").Value;
                }

                ArrowNavPoint arrowNavPoint = new ArrowNavPoint(id, new Vector2(
                    float.Parse(x, System.Globalization.CultureInfo.InvariantCulture), 
                    float.Parse(y, System.Globalization.CultureInfo.InvariantCulture)
                ), bool.Parse(portal), connects);

                arrowNavPoints[i] = arrowNavPoint;
            }

            // Parsing point
            XmlNode pointNode = xml.DocumentElement.SelectSingleNode("point");
            // The point element is parsed like any prefab and then receives the room's rounded
            // rotation.
            m_Point = new WorldPrefab(pointNode);
            m_Point.SetDefaultRotation(m_DefaultRotation);

            // The leading // searches the whole document, so lighting phases are found wherever a
            // lighting element sits, not only directly under the root.
            xmlNodeLighting = xml.DocumentElement.SelectNodes("//lighting/phase");
            // The cast truncates instead of rounding, so 2.9 becomes 2, whereas the override path
            // in GetPriority rounds.
            m_Priority = (int)xml.DocumentElement.GetFloatAttribute("priority", 0);
        }

        public string[] GetMaskTextures()
        {
            return m_MaskTextures;
        }

        public string[] GetDetailTextures()
        {
            return m_DetailTextures;
        }

        /// <summary>
        /// Tile files sit beside the XML file and are numbered from 1. For rooms/forest.xml with
        /// two masks this gives rooms/forest.tile1.png and rooms/forest.tile2.png, each then passed
        /// through GetPath.
        /// </summary>
        public string[] GetMaskTiles()
        {
            String[] paths = new String[m_MaskTextures.Length];

            for (int i = 0; i < m_MaskTextures.Length; i++)
            {
                paths[i] = Path.Combine(
                    Path.GetDirectoryName(m_XmlPath),
                    Path.GetFileNameWithoutExtension(m_XmlPath) + ".tile" + (i + 1).ToString() + ".png"
                ).GetPath();
            }

            return paths;
        }

        /// <summary>
        /// Detail maps are numbered from 0, unlike mask tiles. Two details for rooms/forest.xml
        /// give forest.detail0.png and forest.detail1.png in the same folder.
        /// </summary>
        public string[] GetDetailTiles()
        {
            String[] paths = new String[m_DetailTextures.Length];

            for (int i = 0; i < m_DetailTextures.Length; i++)
            {
                paths[i] = Path.Combine(
                    Path.GetDirectoryName(m_XmlPath),
                    Path.GetFileNameWithoutExtension(m_XmlPath) + ".detail" + (i).ToString() + ".png"
                ).GetPath();
            }

            return paths;
        }

        /// <summary>
        /// Uses the same zero-based numbering as GetDetailTiles with a .set extension, so index i
        /// of both arrays refers to the same detail entry.
        /// </summary>
        public string[] GetDetailSets()
        {
            String[] paths = new String[m_DetailTextures.Length];

            for (int i = 0; i < m_DetailTextures.Length; i++)
            {
                paths[i] = Path.Combine(
                    Path.GetDirectoryName(m_XmlPath),
                    Path.GetFileNameWithoutExtension(m_XmlPath) + ".detail" + (i).ToString() + ".set"
                ).GetPath();
            }

            return paths;
        }

        public string GetLutTexture()
        {
            return m_LutTexture;
        }

        public float GetLutValue()
        {
            return m_LutValue;
        }

        public XmlNodeList GetLightingData()
        {
            return xmlNodeLighting;
        }

        public string GetXmlPath()
        {
            return m_XmlPath;
        }

        /// <summary>
        /// The heightmap shares the XML file's folder and base name, so rooms/forest.xml maps to
        /// rooms/forest.hmp.
        /// </summary>
        public string GetHeightmapFileName()
        {
            return Path.Combine(
                Path.GetDirectoryName(m_XmlPath),
                Path.GetFileNameWithoutExtension(m_XmlPath) + ".hmp"
            ).GetPath();
        }

		/// <summary>
		/// Проверка существования файла пути
		/// </summary>
        public bool IsHeightmapExists()
        {
            return File.Exists(GetHeightmapFileName());
        }

		/// <summary>
		/// Получить кколичество объектов для заданной площади
		/// </summary>
		public int GetCountForSquare(float square)
        {
			// The count starts from the sum of all prefab distributions multiplied by square. With
			// distributions 0.01 and 0.02 and a square of 100 that is 3, which RoundToInt returns
			// as 3; an empty prefab array gives 0.
			double sumDistribution = 0;

            for (int i = 0; i < m_Prefabs.Length; i++)
            {
				sumDistribution += m_Prefabs[i].GetDistribution();
            }

			float result = (float)(sumDistribution * square);
			float extra  = result - Mathf.Ceil(result);

			extra = (UnityEngine.Random.Range(0f, 1f) < extra) ? 1 : 0;

            return Mathf.RoundToInt(result + extra);
        }

        public WorldPrefab GetPoint()
		{
            return this.m_Point;
        }

		/// <summary>
		/// Получить префаб
		/// </summary>
        public WorldPrefab GetPrefab()
        {
			// Selection is a roulette over GetValue, not GetDistribution. With values 1 and 3 the
			// sum is 4. A draw giving rand 2.5 subtracts 1 (1.5 left, index 1) and then 3 (-1.5,
			// index 2), so index - 1 returns the second prefab.
			var sumDistribution = (double)0;

            for (int i = 0; i < m_Prefabs.Length; i++)
            {
				sumDistribution += m_Prefabs[i].GetValue();
            }

			var rand = sumDistribution * RandomHelper.GetDouble();
			var index = 0;

			while (rand > 0)
            {
				rand -= m_Prefabs [index].GetValue ();

				index ++;
			}

            return m_Prefabs[index - 1];
        }

        public string GetGroup()
        {
            return this.m_Group;
        }

        public string GetName()
        {
            return this.m_Name;
        }

        public string GetTexture()
        {
            return m_RoomTexture;
        }

        public sWorldPlace[] GetPlaces()
        {
            return m_Places;
        }

        public sWorldShelter[] GetShelters()
        {
            return m_Shelters;
        }

        public ArrowNavPoint[] GetArrowNavPoints()
        {
            return arrowNavPoints;
        }

        /// <summary>
        /// Вернуть приоритет. Если в сетке приоритетов помещения (Room Layout Grid) есть приоритет для текущего помещения, то вернуть его
        /// </summary>
        public int GetPriority()
        {
            // The grid's attribute wins only when it is present and non-empty, and it is rounded,
            // so 3.6 gives 4. Otherwise the file's truncated priority is returned.
            if (roomNode != null && !String.IsNullOrEmpty(roomNode.GetStringAttribute("priority", "")))
            {
                return Mathf.RoundToInt(roomNode.GetFloatAttribute("priority", 0));
            }
            else return m_Priority;
        }
	}
}
