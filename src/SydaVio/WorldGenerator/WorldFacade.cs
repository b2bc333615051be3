/*
 * Owns one world's configuration, room layout, terrain and scatter generator, and registers itself
 * as GameController.instance.worldFacade so code such as WorldPrefab can read the world size.
 * Rooms must be added via CreateRooms, or restored via Load, before terrain heights, places,
 * shelters and nav points are built, since those steps read the room points of roomDistribution.
 * Room-local positions become world positions by rotating by the room's rotation step in -90
 * degree increments and adding the room position. Save and Load persist the room and cloud files,
 * plus base and character positions, in the caller's Hashtable.
 */
using System.Xml;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Profile;
using SydaVio.Core;
using SydaVio.WorldGenerator.Utils;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using SydaVio.Extensions;
using System.IO;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Main.Services.NavService.Data;

namespace SydaVio.WorldGenerator
{
	public class WorldFacade
	{
		public string baseIconGUID {get; internal set;}
		public int worldSize;
		public int defaultLevel = -1;
		public RoomDistribution roomDistribution;
		public TerrainGenerator terrainGenerator;
		public ScatterGenerator scatterGenerator;
		public List<sWorldPlace> places = new List<sWorldPlace>();
		public List<sWorldShelter> shelters = new List<sWorldShelter>();
		public WorldConfig worldConfig;
		public Vector2 centerVector;
		public Vector2 characterPosition;
		public Dictionary<string, ArrowNavPoint[]> arrowNavPoints = new Dictionary<string, ArrowNavPoint[]>();
		public Vector2 basePlaceHolder = Vector2.one;
		public WorldFacade(string xmlPath)
		{
			worldConfig = new WorldConfig(xmlPath);
			worldSize = worldConfig.worldSize;
			// The third argument is 1.5 times the Voronoi resolution, rounded, e.g. 100 gives 150;
			// Load passes a fixed 150 instead.
			roomDistribution = new RoomDistribution(worldSize, worldConfig.voronoiResolution, Mathf.RoundToInt(worldConfig.voronoiResolution * 1.5f));
			scatterGenerator = new ScatterGenerator(worldSize);
			// WorldPrefab instances created after this point read worldSize through this
			// registration.
			GameController.instance.worldFacade = this;
			centerVector = new Vector2(worldSize / 2f, worldSize / 2f);
		}
		public Vector2 GetBasePosition(){
			return basePlaceHolder;
		}
		public Vector2 GetCharacterPosition(){
			// Vector2.zero marks an unset position, so a character placed exactly at the origin is
			// recomputed; with no rooms it stays zero and is retried on the next call.
			if (characterPosition == Vector2.zero) 
	        {                    
		        VoronoiPoint[] rooms = roomDistribution.GetRoomPoints();
		        if(rooms.Length != 0) {
		        	characterPosition = rooms[0].GetPosition();
		        }
	        }    
			return characterPosition;
		}
		public void CreatePlaces()
		{
			foreach (VoronoiPoint room in roomDistribution.GetRoomPoints()){
				sWorldPlace[] roomPlaces = room.m_Room.GetPlaces();
				for (int i = 0; i < roomPlaces.Length; i++){
					// Rotation type 1 turns by -90°, 2 by -180° and 3 by -270°, then the room's
					// world position is added.
					roomPlaces[i].position = roomPlaces[i].position.RotateAroundY(room.m_Room.GetPoint().GetRotationType() * (-90 * 1.0f) * Mathf.Deg2Rad) + room.GetPosition();
				}
				// places is never cleared, so calling CreatePlaces twice appends every place
				// again; the same holds for shelters.
				places.AddRange(roomPlaces);
			}
			// shelters
			foreach (VoronoiPoint room in roomDistribution.GetRoomPoints()){				
				sWorldShelter[] roomShelters = room.m_Room.GetShelters();
				for (int i = 0; i < roomShelters.Length; i++){
					roomShelters[i].position = roomShelters[i].position.RotateAroundY(room.m_Room.GetPoint().GetRotationType() * (-90 * 1.0f) * Mathf.Deg2Rad) + room.GetPosition();
				}
				shelters.AddRange(roomShelters);
			}
		}
		public Vector2 TransformToRoomPosition(Vector2 point, WorldRoom room){
			// Rotates by +90° per rotation step, the opposite direction to CreatePlaces, then
			// subtracts the room position.
			point = point.RotateAroundY(room.GetPoint().GetRotationType() * (90 * 1.0f) * Mathf.Deg2Rad) - roomDistribution.GetRoomPosition(room);
			return point;
		}
		public void CreateArrowNavPoints()
		{
			foreach (VoronoiPoint room in roomDistribution.GetRoomPoints()){
				
				ArrowNavPoint[] roomArrowNavPoints = room.m_Room.GetArrowNavPoints();
				for (int i = 0; i < roomArrowNavPoints.Length; i++){
					roomArrowNavPoints[i].position = roomArrowNavPoints[i].position.RotateAroundY(room.m_Room.GetPoint().GetRotationType() * (-90 * 1.0f) * Mathf.Deg2Rad) + room.GetPosition();
				}
				// Dictionary.Add throws if two rooms share a name.
				arrowNavPoints.Add(room.m_Room.GetName(), roomArrowNavPoints);
			}

			// Every ordered pair is visited, so each pair of nearby rooms is handled twice with
			// roles swapped; rooms count as neighbours when their centres are within both radii
			// plus 50, e.g. radii 40 and 60 allow up to 150.
			foreach (VoronoiPoint _roomA in roomDistribution.GetRoomPoints()){
				foreach (VoronoiPoint _roomB in roomDistribution.GetRoomPoints()){
					var distance = _roomA.GetRadius() + _roomB.GetRadius() + 50f;
					if(_roomA.m_Room.GetName() != _roomB.m_Room.GetName() && Vector2.Distance(_roomA.GetPosition(), _roomB.GetPosition()) <= distance) {
						
						var id_a = -1;
						var id_b = -1;
						var minposition_a = float.MaxValue;
						var minposition_b = float.MaxValue;
						var roomname_a = _roomA.m_Room.GetName();
						var roomname_b = _roomB.m_Room.GetName();

						float position;

						// Finds the nav point of room B nearest room A's centre, of any kind; ties
						// go to the later index because of <=.
						for (int i = 0; i < arrowNavPoints[roomname_b].Length; i++){
							position = Vector2.Distance(_roomA.GetPosition(), (Vector2)arrowNavPoints[roomname_b][i].GetPosition());
							if(position <= minposition_a) {
								minposition_a = position;
								id_a = i;
							}
						}
						
						for (int i = 0; i < arrowNavPoints[roomname_a].Length; i++){
							// For room A, only points bound to a POI are candidates for the one
							// nearest room B's centre.
							if(!arrowNavPoints[roomname_a][i].IsPoiBound()) continue;
							position = Vector2.Distance(_roomB.GetPosition(), (Vector2) arrowNavPoints[roomname_a][i].GetPosition());
							if(position <= minposition_b) {
								minposition_b = position;
								id_b = i;
							}
						}
						// The link is stored in both points' idArray so it can be followed from
						// either side; if either room has no candidate, nothing is linked.
						if(id_a != -1 && id_b != -1){
							arrowNavPoints[roomname_b][id_a].idArray.Add(arrowNavPoints[roomname_a][id_b].GetId());
							arrowNavPoints[roomname_a][id_b].idArray.Add(arrowNavPoints[roomname_b][id_a].GetId());
						}
					}
				}
			}
		}

		public string GetRoomFromSequence(string sequence){			
			var sequencesDocument = new XmlDocument();			
			sequencesDocument.XmlResolver = new XmlDummyResolver();
			// The sequences file is read from disk on every call.
			sequencesDocument.Load(PathUtils.GetPath("data/config/rooms/sequences.xml"));
			XmlNode root = sequencesDocument.DocumentElement;
			// A name with no matching sequence element leaves xmlNode null, and reading ChildNodes
			// below then throws.
			XmlNode xmlNode = root.SelectSingleNode("sequence[@name='"+sequence+"']");

			var _rooms = new List<string>();
			var _roomsPriority = new List<float>();
				var _config = xmlNode.ChildNodes;
				var _used_rooms = new List<string>();
				if (UserProfileManager.GetInstance().GetCurrentProfile().storage.ContainsKey("usedRooms")){
					_used_rooms.AddRange(UserProfileManager.GetInstance().GetCurrentProfile().storage["usedRooms"] as string[]);
				}
				foreach (XmlNode roomConfig in _config){					
		    		// An entry marked once is skipped if its room text already appears in the
		    		// profile's usedRooms list; other entries are always eligible.
		    		bool conditionMatch = !roomConfig.GetBoolAttribute("once", false) || (_used_rooms.IndexOf(roomConfig.InnerText) < 0);
			        if(conditionMatch) {
			        	_roomsPriority.Add(roomConfig.GetFloatAttribute("chance", 1.0f));
				        _rooms.Add(roomConfig.InnerText);
				    }
		        }				
			if(_rooms.Count > 0) {
				var _randId = RandomHelper.SelectIndexByPriorities(_roomsPriority.ToArray<float>());
				var _name = _rooms[_randId];
				// The picked name is recorded in usedRooms whether or not it was marked once, and
				// the profile storage receives a new array.
				_used_rooms.Add(_name);
				UserProfileManager.GetInstance().GetCurrentProfile().storage["usedRooms"] = _used_rooms.ToArray();
				return _name;
			}
			// Returns null when every entry was excluded; CreateRooms then skips that room slot.
			return null;
		}
		public void CreateRooms()
		{			
			DebugProfileTimer.StaticStart("GENERATE ROOM CLOUD");
			for (int i = 0; i < worldConfig.rooms.Length; i++){
				// A leading $ means the text names a sequence that resolves to one room; otherwise
				// the text is the room name itself.
				if(worldConfig.rooms[i].InnerText.StartsWith("$")) {
					var sequenceName = GetRoomFromSequence(worldConfig.rooms[i].InnerText.Substring(1));
					if(!string.IsNullOrEmpty(sequenceName)){
						roomDistribution.AddRoom(new WorldRoom(sequenceName, worldConfig.rooms[i]));
					}
				}else{
					roomDistribution.AddRoom(new WorldRoom(worldConfig.rooms[i].InnerText, worldConfig.rooms[i]));
				}				
			}
			// The cloud is generated only after all rooms are added, using the world type from the
			// config.
			roomDistribution.GenerateCloud(worldConfig.worldType);
			DebugProfileTimer.StaticResult();
		}
		public void CreateTerrain()
		{						
			DebugProfileTimer.StaticStart("GENERATE TERRAIN");			
			this.terrainGenerator = new TerrainGenerator(worldSize);
			terrainGenerator.GenerateTerrain();
			DebugProfileTimer.StaticResult();
			
			DebugProfileTimer.StaticStart("ADJUST HEIGHTS");
			// Needs the rooms from CreateRooms, since heights are adjusted from the room
			// distribution.
			terrainGenerator.GenerateHeights(roomDistribution);
			DebugProfileTimer.StaticResult();
		}

		public void LoadTerrain(){
			this.terrainGenerator = new TerrainGenerator(worldSize);
			// A fresh terrain is generated first so that the saved terrain.data can be written
			// into its terrainData, and Flush then applies it.
			terrainGenerator.GenerateTerrain();
			var _serialized_terrain = SerializedTerrain.LoadTerrain(GameController.instance.GetCurrentWorldDirectory() + "/terrain.data");
			_serialized_terrain.SetTerrainData(terrainGenerator.GetTerrain().terrainData);
			terrainGenerator.GetTerrain().Flush();
		}

		public float GetHeight(Vector3 position){
			// Returns 0 until CreateTerrain or LoadTerrain has built a terrain.
			if (terrainGenerator == null || terrainGenerator.GetTerrain()==null) return 0;
			return terrainGenerator.GetTerrain().SampleHeight(position);
		}

		public float GetHeight(float x, float y){
			if (terrainGenerator == null || terrainGenerator.GetTerrain()==null) return 0;
			return terrainGenerator.GetTerrain().SampleHeight(new Vector3(x, 0, y));
		}
		public void Save(string dirName, Hashtable dtWorld)
		{
			if(!Directory.Exists(GameController.instance.GetCurrentWorldDirectory())) {
	            Directory.CreateDirectory(GameController.instance.GetCurrentWorldDirectory());
	        }
			// Files go under GameController's current world directory, created above if absent.
			roomDistribution.SaveRooms(Path.Combine(GameController.instance.GetCurrentWorldDirectory(), "rl.dat"), dtWorld);
			roomDistribution.SaveCloud(Path.Combine(GameController.instance.GetCurrentWorldDirectory(), "rd.dat"), dtWorld);
			// Hashtable.Add throws if dtWorld already holds any of these keys; positions are
			// stored as boxed floats, matching the (float) unboxing in Load.
			dtWorld.Add("defaultLevel", defaultLevel);
			dtWorld.Add("wf_base_x", basePlaceHolder.x);
			dtWorld.Add("wf_base_y", basePlaceHolder.y);
			dtWorld.Add("wf_character_x", characterPosition.x);
			dtWorld.Add("wf_character_y", characterPosition.y);
		}

		public byte[] SaveAsBytes(){
			throw new System.Exception("Removed method");
		}
		
		public void Load(string dirName, Hashtable dtWorld)
		{

			if(!Directory.Exists(dirName)) {
	            Directory.CreateDirectory(dirName);
	        }

			
			// Replaces the room distribution built in the constructor; rooms are recreated from
			// saved names with no XML node.
			roomDistribution = new RoomDistribution(worldSize, worldConfig.voronoiResolution, Mathf.RoundToInt(150f));
			var rnames = roomDistribution.LoadRooms(Path.Combine(dirName, "rl.dat"), dtWorld);
			
			foreach (var rname in rnames){
				roomDistribution.AddRoom(new WorldRoom(rname,null));
			}
			
			roomDistribution.LoadCloud(Path.Combine(dirName, "rd.dat"), dtWorld);
			
			// The casts need the values stored as float, as Save writes them; a missing key yields
			// null and the unboxing throws.
			basePlaceHolder.x = (float)dtWorld["wf_base_x"];
			basePlaceHolder.y = (float)dtWorld["wf_base_y"];
			
			characterPosition.x = (float)dtWorld["wf_character_x"];
			characterPosition.y = (float)dtWorld["wf_character_y"];
		}
	}

}
