/*
 * Describes one quest marker and works out where in the world it should point. For a tag,
 * GetPosition asks the tag database on every call. For a GUID it returns a cached position once
 * found. Otherwise it falls back, in order, to a world place, the dungeon exit, neighbouring
 * dungeon worlds, and finally the main building or the player's base. A GUID that is currently
 * loaded yields its object's position raised by the entity height, and an unloaded known GUID
 * yields its storage position; neither result is cached. Vector3.one marks the cache as empty, and
 * ResetCache sets it back to that.
 */
using UnityEngine;
using SydaVio.WorldGenerator.Containers;
using SydaVio.Core;
using SydaVio.WorldGenerator;
using System.Collections.Generic;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Main.Profile;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Services;

namespace SydaVio.QuestSystem{
	public class TrackingIcon {
		private float radius;
		private Sprite sprite;
		private string GUID;
		private bool rotate;
		private bool isDungeonEntersChecked = false;
		private bool isDungeonExitChecked = false;

		/// <summary>
		/// Vector3.one means no position is cached; a real position exactly at (1,1,1) would be
		/// recomputed on each call.
		/// </summary>
		private Vector3 cachedPosition = Vector3.one;
		private bool isTag = false;

		public string spritePath;
		public GameObject assignedGameObject;
		public Image assignedImage;

        /// <summary>
        /// Set from outside; it stays 0 unless assigned.
        /// </summary>
        public float maxRadius;
        public bool showNearIcon = true;

		public TrackingIcon(string GUID, float radius, Sprite sprite, bool rotate, string spritePath, bool isTag = false){
			this.GUID = GUID;
			this.radius = radius;
			this.sprite = sprite;
			this.rotate = rotate;
			this.spritePath = spritePath;
			this.isTag = isTag;
		}

		public bool GetRotate(){
			return rotate;
		}

		public string GetGUID(){
			return GUID;
		}

		public void ResetCache(){
			cachedPosition = Vector3.one;
		}

		public bool InThisWorld(){
			Vector3 inWorldPos = GetPosition();
			inWorldPos.y = 0;
			Vector2 playerPos = GameController.instance.worldFacade.GetBasePosition();
			Vector3 playerWorldPos = new Vector3(playerPos.x, 0, playerPos.y);
			// Compares only horizontal distance, with y set to zero, between the marker and the
			// base position, returning true when they are more than 15 units apart.
			return Vector3.Distance(inWorldPos, playerWorldPos) > 15;
		}

		public Vector3 GetPosition(){

			if(isTag) {
				Vector3 pos = GameController.instance.streamController.tagDatabase.GetTagPosition(GUID);
				// Both branches hand back what the tag database reports, including Vector3.zero.
				if(pos != Vector3.zero) {
					return pos;
				}
				else 
					return Vector3.zero;
			}

			if(cachedPosition != Vector3.one){
				return cachedPosition;
			}


			// The stream controller does not know this GUID, so the other sources are tried in
			// order, caching the first one found.
			if(!GameController.instance.streamController.IsGuidExists(GUID)) {

				if(GameController.Service<WorldPlaceManager>().isPlaceExists(GUID))
				{
					Vector2 resPos = GameController.Service<WorldPlaceManager>().GetWorldPlace(GUID);
					// World places are stored as 2D (x, z), so the height is sampled from the
					// terrain at that point.
					float res = GameController.instance.worldFacade.GetHeight(resPos.x, resPos.y);
					this.cachedPosition = new Vector3(resPos.x, res, resPos.y);
					return this.cachedPosition;
				}
				else if(GameController.instance.worldFacade.worldConfig.worldType == WorldConfig.eWorldType.WORLD_TYPE_DUNGEON) {
					// Inside a dungeon the marker points at the first storage tagged dungeonexit,
					// or at zero when there is none.
					List<SpaceStorage> exit = GameController.instance.streamController.tagDatabase.GetStoragesByTag("dungeonexit");

					if(exit.Count > 0) {
						this.cachedPosition = exit[0].GetPosition();
						return this.cachedPosition;
					}
					else {
						cachedPosition = Vector3.zero;
						return cachedPosition;
					}
				}

				WorldDescription currentWorld = WorldDefinitionManager.GetCurrentWorldDescription();
				if(currentWorld != null)
				{
					Dictionary<string, string> dungeons = currentWorld.GetDungeons();

					// All dungeons are checked for a predefined GUID before any local database is
					// checked. A hit points at the position registered under that dungeon world's
					// UUID in the current stream.
					foreach(KeyValuePair<string, string> a in dungeons)
					{
						WorldDescription neighWorld = WorldDefinitionManager.GetWorldIndex(a.Key);
						if(neighWorld != null)
						{
							//find in db
							if(neighWorld.IsHaveGuidPredefined(GUID))
							{
								this.cachedPosition = GameController.instance.streamController.GetPositionByGUID(neighWorld.GetUUID());
								return this.cachedPosition;
							}
						}
					}

					foreach(KeyValuePair<string, string> a in dungeons)
					{
						WorldDescription neighWorld = WorldDefinitionManager.GetWorldIndex(a.Key);
						if(neighWorld != null)
						{
							//find in pools
							if(neighWorld.IsHaveGuidInLocalDatabase(GUID))
							{
								this.cachedPosition = GameController.instance.streamController.GetPositionByGUID(neighWorld.GetUUID());
								return this.cachedPosition;
							}
						}
					}
				}
				Vector2 playerPos = GameController.instance.worldFacade.GetBasePosition();

				// Last resort: the main building's tag position, otherwise the player's base at
				// the player's current height. The result is cached and showNearIcon is set.
				Vector3 mainBuilding = GameController.instance.streamController.tagDatabase.GetTagPosition("MainBuildingEntity");
				if(mainBuilding != Vector3.zero) {
					cachedPosition = mainBuilding;
				}
				else {
					cachedPosition = new Vector3(playerPos.x, GameController.instance.playerEntity.transform.position.y, playerPos.y);
				}
				showNearIcon = true;
				return this.cachedPosition;

			} else if(GameController.instance.streamController.IsGuidLoaded(GUID)) {
				GameObject curObj = GameController.instance.streamController.GetObjectByGUID(GUID);
				// A dead enemy returns zero, and this result is not cached.
				if(curObj.GetGameEntity() is EnemyEntity && (curObj.GetGameEntity() as EnemyEntity).isDeath)
				{
					return Vector3.zero;
				}

				// Raised by the entity height so the marker sits above the object.
				return curObj.transform.position + curObj.GetGameEntity().height * Vector3.up;
			}
			// Known but not loaded: the stored position is used and not cached.
			return GameController.instance.streamController.GetStorageByGUID(GUID).GetPosition();
		}


		public bool IsPlace()
		{
			// WorldPlaceManager is queried on every call; nothing is cached.
			return GameController.Service<WorldPlaceManager>().isPlaceExists(this.GUID);
		}
		
		public Sprite GetSprite(){
			return this.sprite;
		}
		
		public float GetRadius(){
			return this.radius;
		}

        public float GetMaxRadius()
        {
            return this.maxRadius;
        }

        public bool GetShowNearIcon()
        {
            return this.showNearIcon;
        }
	}
}
