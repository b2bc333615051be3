/*
 * Reads a world description XML into public fields that the world generator reads. Optional
 * elements get defaults, and a missing required element makes construction throw. It then pushes
 * values derived from the world size into global shader properties. Room entries are resolved
 * once, at construction, through the random group selection of XmlGroup, so the rooms array is a
 * fixed pick for this instance. Construction needs a live texture database on GameFacadeSingleton
 * because it loads the wall texture.
 */
using System;
using System.Xml;

using UnityEngine;

using SydaVio.Extensions;
using SydaVio.Helpers;
namespace SydaVio.WorldGenerator.Containers
{
	public class WorldConfig
	{
		public enum eWorldType
		{
			WORLD_TYPE_NORMAL,
			WORLD_TYPE_DUNGEON
		}
		public eWorldType worldType;
		public string name;
		public int minHeight;
		public int quadSize;
		public int quadCount;
		public int worldSize;
		public int voronoiResolution;
		public int levelOffset;
		public bool generateBase;
		public bool lockRoomPositions = false;
		public string[] worldScripts;
		public string[] worldScriptIncludes;
		public string[] worldScriptExcludes;
		public XmlNode[] rooms;
		public string weatherConfig;
		public XmlNodeList xmlNodeLighting;
		public string lutTexture;
		/// <summary>
		/// Stays 0 when there is no lut element; with one, it takes the value attribute or 0.5.
		/// </summary>
		private float lutValue;
		public float padding;
		public string worldEdge;

		public WorldConfig(string xmlPath)
		{
			var document = new XmlDocument();
			document.XmlResolver = new XmlDummyResolver();
			document.Load(PathUtils.GetPath(xmlPath));
			if(document.DocumentElement.HasAttribute("name")){
				name = document.DocumentElement.Attributes["name"].Value;
			}
			if(document.DocumentElement.SelectSingleNode("worldType") != null ){ 
				// Enum.Parse is called with ignoreCase true, so lowercase text such as
				// world_type_dungeon works; unknown text throws.
				worldType = (eWorldType) Enum.Parse(typeof(eWorldType), document.DocumentElement.SelectSingleNode("worldType").InnerText, true);
			}else{
				worldType = eWorldType.WORLD_TYPE_NORMAL;
			}
			if(document.DocumentElement.SelectSingleNode("edge") != null ){
				worldEdge = document.DocumentElement.SelectSingleNode("edge").InnerText;
			}else{
				worldEdge = "DesertEdgeBlockEntity";
			}
			padding = 5f;
			if(document.DocumentElement.SelectSingleNode("padding") != null ){
				// float.Parse uses the current culture, so the expected decimal separator depends
				// on the machine locale.
				padding = float.Parse(document.DocumentElement.SelectSingleNode("padding").InnerText);
			}
			// These four elements are required: a missing one makes SelectSingleNode return null
			// and the InnerText access throws.
			minHeight = int.Parse(document.DocumentElement.SelectSingleNode("minHeight").InnerText);
			quadSize = int.Parse(document.DocumentElement.SelectSingleNode("quadSize").InnerText);
			// quadCount is read from the worldSize element; the size in world units is computed
			// below as quadCount * quadSize, e.g. 16 quads of 64 give 1024.
			quadCount = int.Parse(document.DocumentElement.SelectSingleNode("worldSize").InnerText);
			voronoiResolution = int.Parse(document.DocumentElement.SelectSingleNode("voronoiResolution").InnerText);
			if(document.DocumentElement.SelectSingleNode("generateBase") != null ){
				generateBase = bool.Parse(document.DocumentElement.SelectSingleNode("generateBase").InnerText);
			}else{
				generateBase = true;
			}
			
			if(document.DocumentElement.SelectSingleNode("lockRoomPositions") != null ){
				lockRoomPositions = bool.Parse(document.DocumentElement.SelectSingleNode("lockRoomPositions").InnerText);
			}else{
				lockRoomPositions = false;
			}
			// The three arrays are parallel: index i holds a script's text and its include and
			// exclude attributes, with an empty string when an attribute is absent.
			var scripts = document.DocumentElement.SelectNodes("scripts/script");
			worldScripts = new string[scripts.Count];
			worldScriptIncludes = new string[scripts.Count];
			worldScriptExcludes = new string[scripts.Count];
			for (int i = 0; i < scripts.Count; i++){
				worldScripts[i] = scripts[i].InnerText;
				worldScriptIncludes[i] = scripts[i].GetStringAttribute("include", "");
				worldScriptExcludes[i] = scripts[i].GetStringAttribute("exclude", "");
			} 
			// Must be set before the shader globals below, which are derived from it.
			worldSize = quadCount * quadSize;

			// parse for rooms
			var roomsNode = document.DocumentElement.SelectSingleNode("rooms");
			rooms = CreateRooms(roomsNode);

			if(document.DocumentElement.SelectSingleNode("level") != null ){
				levelOffset = int.Parse(document.DocumentElement.SelectSingleNode("level").InnerText);
			}else{
				levelOffset = 0;
			}

			var _weather = document.DocumentElement.SelectSingleNode("weather");
			if(_weather != null){
				weatherConfig = _weather.InnerText;
			} else {
				weatherConfig = "data/config/weather.xml";
			}

			// The leading // makes the XPath search the whole document, so lighting/phase elements
			// nested anywhere match.
			xmlNodeLighting = document.DocumentElement.SelectNodes("//lighting/phase");
			var _lut = document.DocumentElement.SelectSingleNode("lut");
			if(_lut != null){
				lutTexture = _lut.InnerText;
				lutValue = _lut.GetFloatAttribute("value", 0.5f);
			}

			Shader.SetGlobalFloat("_GlobalCenterX", worldSize / 2f);
			Shader.SetGlobalFloat("_GlobalCenterY", worldSize / 2f);
			// The radius is the half-diagonal of the square world: for worldSize 1024 the center
			// is (512, 512) and the radius is sqrt(512² + 512²) ≈ 724.1.
			Shader.SetGlobalFloat("_GlobalRadius", Mathf.Sqrt((worldSize / 2f) * (worldSize / 2f) + (worldSize / 2f) * (worldSize / 2f)));
			Shader.SetGlobalFloat("_GlobalMinHeight", 45.0f);

			Shader.SetGlobalTexture("_WallTexture", GameFacadeSingleton.Instance.textureDatabase.GetTexture("data/textures/bioms/wall_01.png", TextureFormat.ARGB32));
			Shader.SetGlobalFloat("_WallTextureScale", 5.0f);
			Shader.SetGlobalFloat("_WallBlendSharpness", 1.0f);
		}

		/// <summary>
		/// Each call builds a new selector tree and selects again, so groups with a select limit
		/// can return a different subset on each call.
		/// </summary>
		public XmlNode[] CreateRooms(XmlNode roomsNode){
			var xmlRoomGenerator = new XmlGroup(roomsNode);
			return xmlRoomGenerator.SelectRooms();
		}
		
		public string GetLutTexture(){
			return lutTexture;
		}
		public float GetLutValue(){
			return lutValue;
		}
		public XmlNodeList GetLightingData(){
			return xmlNodeLighting;
		}
	}
}
