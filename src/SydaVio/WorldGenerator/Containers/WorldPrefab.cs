/*
 * Describes one scatter object type parsed from a prefab XML element: its name, priority,
 * placement offsets, rotation, extra data parameters and nested child prefabs. The constructor
 * turns the distribution class into a density in objects per square unit. That density is capped
 * by how many objects of the given radius fit in the world, which requires
 * GameController.instance.worldFacade to be set beforehand. Callers take candidate objects from
 * GetObjects and the density from GetDistribution. Once a position type has been set,
 * GetRotationType gives a 0–3 rotation step.
 */
using System.Collections;
using SydaVio.Core;
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using System.Xml;
using System.Linq;
using SydaVio.WorldGenerator;

namespace SydaVio.WorldGenerator.Containers
{
	public class WorldPrefab
	{
		private Hashtable data = new Hashtable();
		protected List<WorldPrefab> childPrefabs = new List<WorldPrefab>();

		public enum eDistribution {
			VERY_VERY_RARE, VERY_RARE, RARE, MEDIUM, OFTEN, VERY_OFTEN, VERY_VERY_OFTEN
		}
		/// <summary>
		/// Indexed in eDistribution order, so the seven entries must stay aligned with the seven
		/// enum values; each instance holds its own array, overridden in the constructor from the
		/// globalScatter config table when available.
		/// </summary>
		public double[] distribTable = new double[] {0.0005, 0.00077, 0.00125, 0.004, 0.0125, 0.05, 0.1};
		
		eDistribution distribution;
		protected double value;
		protected double count;
		protected string name;
		protected float radius;
		protected FloatRange horizontal;
		protected FloatRange vertical;
		protected string positionType;
		protected int priority;
		protected string texture;
		protected float textureRadius;
		protected bool randomChild;
		protected Vector3 rotation;
		protected bool globalRotation;
		protected int defaultRotationType;
		public WorldPrefab(System.Xml.XmlNode xmlNode)
		{
			eDistribution[] _dists = System.Enum.GetValues(typeof(eDistribution)).Cast<eDistribution>().ToArray<eDistribution>();
			for (int i = 0 ; i < _dists.Length; i++) {
				if(ConfigDatabase.instance != null ) {
					// Looks up row "global" and the column named after the enum value, such as
					// "RARE", keeping the built-in value when the entry is absent.
					distribTable[i] = ConfigDatabase.instance.GetTable("globalScatter").GetDouble("global", _dists[i].ToString(), distribTable[i]);
				}
			}
			name = xmlNode.GetStringAttribute("name", "noname");
			priority = Mathf.RoundToInt(xmlNode.GetFloatAttribute("priority", 0));
			randomChild = xmlNode.GetBoolAttribute("random", false);
			globalRotation = xmlNode.GetBoolAttribute("randomRotation", false);

			value = xmlNode.GetFloatAttribute("value", 0);
			string xmlDist = xmlNode.GetStringAttribute("distribution", "MEDIUM");
			// This parse is case-sensitive, and an unknown name throws.
			distribution = (eDistribution) System.Enum.Parse(typeof(eDistribution), xmlDist);
			count = distribTable[(int)distribution];
			radius = xmlNode.GetFloatAttribute("radius", 1);
			string x = xmlNode.GetStringAttribute("x", "0");
			string y = xmlNode.GetStringAttribute("y", "0");
			horizontal = ParseHelper.ParseMinMaxFloat(x, '~');
			vertical = ParseHelper.ParseMinMaxFloat(y, '~');
			texture = xmlNode.GetStringAttribute("texture");
			textureRadius = xmlNode.GetFloatAttribute("textureRadius");
			rotation = xmlNode.GetVector3Attribute("r", Vector3.zero);
			if (xmlNode.HasChildNodes)
			{
				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					if (node.Name == "data")
					{
						// The first data element with a given name wins, and later duplicates only
						// log an error; a data element without a name attribute throws
						// NullReferenceException.
						if(!data.ContainsKey(node.Attributes["name"].Value)) data.Add(node.Attributes["name"].Value, node.InnerText); else
							Debug.LogError("Dublicate param:" + node.Attributes["name"].Value + " in POI Object" + this.name);
							
					}
					if (node.Name == "prefab")
					{
						childPrefabs.Add(new WorldPrefab(node));
					}
				}

			}
			// A leaf prefab lists itself as its only child, so GetObjects always yields something
			// to place.
			if (childPrefabs.Count == 0)
			{
				childPrefabs.Add(this);
			}
			// Hashtable.Add throws if a data child already used the key texture or textureRadius.
			data.Add("texture", texture);
			data.Add("textureRadius", textureRadius);

			// Example with worldSize 1000 and MEDIUM (0.004): the radius-1 cap is 125000 / 1e6 =
			// 0.125, and times 0.004 that gives 0.0005. Radius 20 caps at floor(1e6 / 3200) = 312
			// per 1e6 = 0.000312, which is smaller and wins. The radius is clamped to at least
			// 0.01 to avoid dividing by zero.
			double maxDensityForRadius = GetMaxDensityForRadius(radius > 0.01f ? radius : 0.01f);
			double maxPointDensity = GetMaxDensityForRadius(1.0f) * distribTable[(int)distribution]; 
			count = maxDensityForRadius < maxPointDensity ? maxDensityForRadius : maxPointDensity;

			// value is replaced by the density, so GetValue and GetDistribution return the same
			// number after construction.
			value = count;
		}
		public bool IsGlobalRotation(){
			return globalRotation;
		}
		//Считаем предельную плотность для радиуса в метрах, чтобы размещенные объекты могли бы вписаться в квадратный метр.
		private double GetMaxDensityForRadius(float radius){
		   var square = GameController.instance.worldFacade.worldSize * GameController.instance.worldFacade.worldSize;
		   // Each object is budgeted 8r² of area, twice its 2r by 2r bounding square; the int cast
		   // truncates the count.
		   var maxCounts = (int) (square / (8*radius*radius));
		   return maxCounts / (double) square;
		}
		

		public List<WorldPrefab> GetObjects()
		{
			if (randomChild)
			{
				// With random set, one child is picked uniformly on every call and returned in a
				// new list; otherwise the internal list itself is returned, so caller changes
				// affect this prefab.
				return new List<WorldPrefab>(new WorldPrefab[] { childPrefabs[UnityEngine.Random.Range(0, childPrefabs.Count)] });
			}
			return childPrefabs;
		}

		public double GetValue()
		{
			return value;
		}

		public Vector2 GetOffset()
		{
			return new Vector2(horizontal.Get(), vertical.Get());
		}

		public double GetDistribution()
		{
			return count;
		}

		public string GetName()
		{
			return name;
		}

		public float GetRadius()
		{
			return radius;
		}
		
		public Vector3 GetRotation(){
			return rotation;
		}

		public Hashtable GetData(){
			// A shallow copy: callers can add or remove keys without touching this prefab, but the
			// values are the same objects.
			return (Hashtable)data.Clone();
		}

		public string GetPositionType(){
			return positionType;
		}
		public void SetPositionType(string value){
			positionType = value;
		}
		
		public int GetPriority(){
			return priority;
		}

		public int GetRotationType()
		{			
			int _rt = 0;
			// A null or unrecognized positionType falls to the default step 0.
			switch (positionType)
			{
				case "top":
					_rt = 3;
					break;
				case "right":
					_rt = 2;
					break;
				case "bottom":
					_rt = 1;
					break;
				default:
					_rt = 0;
					break;
			}
			// Steps combine modulo 4, e.g. "right" (2) with default 3 gives 5 % 4 = 1; a negative
			// default can give a negative result because C# % keeps the sign.
			_rt = (_rt + defaultRotationType) % 4;
			return _rt;
		}
		internal void SetDefaultRotation(int defaultRotation){
			defaultRotationType = defaultRotation;
		}
	}	
}
