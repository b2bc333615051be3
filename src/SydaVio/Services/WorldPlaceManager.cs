/*
 * Keeps the world's tagged places as a list, copied from the world facade on start and stored
 * inside the world save table. Lookups scan the list by tag. GetWorldPlace returns the first
 * match, GetWorldPlaceForUse returns it and removes it so it is handed out only once, and
 * GetRandomWorldPlace picks uniformly among all matches. Each returns Vector2.zero when no tag
 * matches.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.UI.UISystem;
using SydaVio.WorldGenerator;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
namespace SydaVio.Services
{
	public class WorldPlaceManager : BaseService
	{
		public List<sWorldPlace> worldPlaces = new List<sWorldPlace>();

		public void DebugPlaces(){
			for(int i=0;i<worldPlaces.Count;i++){
				Debug.Log(worldPlaces[i].tag+" - "+worldPlaces[i].x+"x"+worldPlaces[i].y);
			}
		}

		public override void OnServiceStart()
		{
			base.OnServiceStart();
			// A list that is already filled, for instance by Deserialize, is kept as it is.
			if (worldPlaces.Count == 0)
			{
				worldPlaces.AddRange(GameController.instance.worldFacade.places);
			}
		}
		public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			Hashtable data = new Hashtable();
			// The list is wrapped in a Hashtable under "places", and nothing is written when
			// dtWorld is null.
			data.Add("places", worldPlaces);
			if (dtWorld != null)
			{
				dtWorld["places"] = data;
			}
		}
		public static WorldPlaceManager Deserialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			if (dtWorld != null)
			{
				Hashtable data = dtWorld["places"] as Hashtable;
				WorldPlaceManager manager = new WorldPlaceManager();
				manager.worldPlaces = data["places"] as List<sWorldPlace>;
				return manager;
			}
			else
			{
				return new WorldPlaceManager();
			}
		}

		public bool isPlaceExists(string tag)
		{
			for(int i=0;i<worldPlaces.Count;i++){
				if (worldPlaces[i].tag == tag)
					return true;
			}
			return false;
		}

        public Vector2 GetWorldPlaceForUse(string tag)
        {
            for (int i = 0; i < worldPlaces.Count; i++)
			{
				if(worldPlaces[i].tag == tag){
					sWorldPlace place = worldPlaces[i];
					worldPlaces.RemoveAt(i);					
					return place.position;
				}
			}
			return Vector2.zero;
        }
		public Vector2 GetWorldPlace(string tag)
		{
			for (int i = 0; i < worldPlaces.Count; i++)
			{
				if(worldPlaces[i].tag == tag){
					return worldPlaces[i].position;
				}
			}
			return Vector2.zero;
		}
		public Vector2 GetRandomWorldPlace(string tag){
			List<Vector2> rand = new List<Vector2>();
			for (int i = 0; i < worldPlaces.Count; i++)
			{
				if(worldPlaces[i].tag == tag){
					sWorldPlace place = worldPlaces[i];					
					rand.Add(place.position);
				}
			}
			if (rand.Count > 0) {
				// Random.Range with int arguments excludes the maximum, so the index runs from 0
				// to Count - 1.
				return rand[UnityEngine.Random.Range(0, rand.Count)];
			}
			return Vector2.zero;
		}

		public Vector3 GetWorldPlaceVector3(string tag){
			Vector2 v = GetWorldPlace(tag);
			// The place's 2D y becomes the world z, and the height comes from the terrain at that
			// point.
			return new Vector3(v.x,0,v.y){
				y = GameController.instance.worldFacade.GetHeight(v.x, v.y)
			};
		}

		public float GetDistanceToPlayer(string placeTag)
		{
            Vector2 player_pos = GameController.instance.playerEntity.GetPosition();
			Vector2 tag_pos = GetWorldPlace(placeTag);
			return Vector2.Distance(player_pos, tag_pos);
		}
	}
}
