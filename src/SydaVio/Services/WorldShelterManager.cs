/*
 * Holds the world's shelters, filled from the world facade on start when the list is empty and
 * saved under "shelters" in the world save table. Answers whether the player stands inside any
 * shelter's radius.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.UI.UISystem;
using SydaVio.WorldGenerator;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
namespace SydaVio.Services
{
	public class WorldShelterManager : BaseService
	{
		public List<sWorldShelter> worldShelters = new List<sWorldShelter>();
		public override void OnServiceStart()
		{
			base.OnServiceStart();
			if(worldShelters.Count == 0)
			{
				worldShelters.AddRange(GameController.instance.worldFacade.shelters);
			}
		}
        public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld)
        {
			string path = GameController.instance.GetCurrentWorldDirectory();
			Hashtable data = new Hashtable();
			// Serialize and Deserialize both use the "shelters" key twice: once on dtWorld and
			// once inside the wrapper Hashtable.
			data.Add("shelters", worldShelters);
			if (dtWorld != null)
			{
				dtWorld["shelters"] = data;
			}
        }

		public static WorldShelterManager Deserialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			if (dtWorld != null)
			{
				Hashtable data = dtWorld["shelters"] as Hashtable;
				WorldShelterManager manager = new WorldShelterManager();
				manager.worldShelters = data["shelters"] as List<sWorldShelter>;
				return manager;
			}
			else
			{
				return new WorldShelterManager();
			}
		}

		public bool IsPlayerInShelter(){
			Vector2 playerPosition = GameController.instance.playerEntity.GetPosition();
			for(int i=0;i<worldShelters.Count;i++){
				// The test is strict: with radius 10, a player exactly 10 units away is outside.
				// The first shelter that contains the player ends the loop.
				if (Vector2.Distance(worldShelters[i].position, playerPosition) < worldShelters[i].radius)
				{
					return true;
				}
			}
			return false;
		}
	}
}
