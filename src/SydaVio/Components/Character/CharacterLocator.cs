/*
 * Keeps a per-character table of named world positions and saves it through SpaceStorage as a
 * count under "clm" plus indexed name/position pairs. After loading, it makes sure a "home" entry
 * exists. By default that is the current position; when the entity config sets home_type to
 * "Place", it is the position of a randomly chosen nearby entity whose name equals home_place.
 */
using System;
using System.Collections.Generic;
using SydaVio;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Character
{
	public class CharacterLocator : BaseComponent
	{
		/// <summary>
		/// Named positions keyed by location name. The map is created in Awake, so Awake must run
		/// before any other method here.
		/// </summary>
		private Dictionary<string, Vector3> map;
		
		
		
		private Vector3 homePosition;
		
		public override void Awake()
		{
			base.Awake();
			map = new Dictionary<string, Vector3>();
		}
		
		public void AddLocation(string name,Vector3 position)
		{
			map[name] = position;
		}
		
		public bool HasLocation(string name)
		{
			return map.ContainsKey(name);
		}
		
		/// <summary>
		/// Unlike HasLocation, asking for a missing name records the character's current position
		/// under that name, and later calls return that stored value.
		/// </summary>
		public Vector3 GetLocation(string name)
		{
			if (!map.ContainsKey(name))
			{
				map.Add(name, transform.position);
			}
			return map[name];
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);
			int count = 0;
			
			foreach (var val in map)
			{
				storage.SetString("clm_" + count + "_name", val.Key);
				storage.SetVector3("clm_" + count + "_pos", val.Value);
				count++;
			}
			// Entry i is written under "clm_i_name" and "clm_i_pos". For example, two entries
			// produce clm_0_*, clm_1_* and clm=2, and OnLoad reads them back by counting up to
			// clm.
			storage.SetInt("clm", map.Count);
		}
		
		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);
			
			// Clearing first means loaded entries replace anything added before loading rather
			// than merging with it.
			map.Clear();
			
			int cells = storage.GetInt("clm", 0);
			
			for(int i = 0; i< cells; i++)
			{
				string name = storage.GetString("clm_" + i + "_name", "");
				Vector3 pos = storage.GetVector3("clm_" + i + "_pos");
				map.Add(name,pos);
			}
			
			if (!HasLocation("home"))
			{
				string homeType = Entity.GetConfig().GetString("home_type",null);
				
				if (string.IsNullOrEmpty(homeType))
				{
					AddLocation("home", this.transform.position);
				} else
				{
					if (homeType == "Place")
					{
						
						string homePlace = Entity.GetConfig().GetString("home_place","");
						
						if (string.IsNullOrEmpty(homePlace))
						{
							AddLocation("home", this.transform.position);
						}
						else
						{
							// Only entities within home_find_radius (default 20) of the character
							// are candidates. When several match, one is picked at random.
							var allPlaces = RaycastHelper.GetEntitiesInRadius(transform.position, Entity.GetConfig().GetFloat("home_find_radius",20f));
							
							List<GameEntity> places = new List<GameEntity>();
							for(int i=0;i< allPlaces.Length;i++){
								if (allPlaces[i].name == homePlace)
								{
									places.Add(allPlaces[i]);
								}
							}
							
							if (places.Count == 0)
							{
								homePosition = this.transform.position;
								AddLocation("home", this.transform.position);
							}
							else
							{
								homePosition = places[UnityEngine.Random.Range(0,places.Count)].transform.position;
								AddLocation("home", homePosition);
							}
							
						}
						
					}
				}
				
			}
			
		}
	}
}
