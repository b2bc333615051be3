/*
 * The final loading step. It restores or creates per-world map data, starts services, renders the
 * world maps, saves, gives the player starting tools, precaches XML configs, and then fades into
 * play. Tick does all of this on its first call and starts a fade whose callback sets isCompleted.
 * Later calls return 0 until that flag is set, then hand the player's transform to the stream
 * controller and return 100. InitMaps renders the whole world once from above and passes the
 * result to the hero map and the minimap.
 */
using UnityEngine;
using SydaVio.Services;
using UnityEngine.UI;
using SydaVio.Helpers;
using SydaVio.Components;
using SydaVio.Entities;
using SydaVio.Entities.Camera;
using SydaVio.UI;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Main.Helpers;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Main.Services;
using SydaVio.UI.UISystem.MiniMap;
using SydaVio.UI.UISystem.HeroWindow.Contents;
using SydaVio.Main.Profile;
using SydaVio.Achievements;
using SydaVio.Components.Character;

namespace SydaVio.Core.LoaderTasks
{
	public class TaskLoadFinalize : BaseLoaderTask
	{
		/// <summary>
		/// Guards the one-time setup. isCompleted is set only from the fade callback.
		/// </summary>
		private bool isFirstTick = true;
		private bool isCompleted = false;

		public TaskLoadFinalize()
		{
		}

		public override int Tick ()
		{
			if (this.isFirstTick)
			{
				// Captured on the first tick and read later in the fade callback, where it picks
				// between the discovered and already-discovered messages.
				bool isNullWorldData = GameController.instance.worldSaveData.worldData == null;

				//LOAD FOG OF WAR
				if (GameController.instance.worldSaveData.worldData != null)
				{
                    // A world with saved data reloads its map and fog from map.dat and fog.png in
                    // its directory.
                    GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().Deserialize(GameController.instance.GetCurrentWorldDirectory() + "map.dat", GameController.instance.worldSaveData.worldData);
					GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().DeserializeFog(GameController.instance.GetCurrentWorldDirectory() + "fog.png", GameController.instance.worldSaveData.worldData);
				}
				

				if (GameController.instance.worldSaveData.worldData == null)
				{
					// A new world instead writes its generated terrain to terrain.data, creating
					// the directory first if it is missing.
					SerializedTerrain serializedTerrain = new SerializedTerrain(GameController.instance.worldFacade.terrainGenerator.GetTerrain().terrainData);
					string directory = GameController.instance.GetCurrentWorldDirectory();
					if (!System.IO.Directory.Exists(directory))
					{
						System.IO.Directory.CreateDirectory(directory);
					}
					SerializedTerrain.SaveTerrain(directory + "/terrain.data", serializedTerrain);
				}

				GameController.instance.serviceManager.OnServiceStart();


                InitMaps();


                // Only worlds that already had saved data are saved here.
                if (GameController.instance.worldSaveData.worldData != null)
                {
                    SaveWorld();
                }


                // Sets Unity's hasChanged flag so that code polling it sees the player as moved.
                GameController.instance.playerEntity.transform.hasChanged = true;


                // Slot 0 gets the pick and axe instruments on every load, whether saved or new.
                GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(0).GetComponent<PlayerHandContainer>().AddInstrument("pick");
				GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(0).GetComponent<PlayerHandContainer>().AddInstrument("axe");


                // The accessor calls are made only for their loading side effect and are timed as
                // one block. Their results are not kept.
                DebugProfileTimer.StaticStart("LOADING XML PRECACHE");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/wood/");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/iron/");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/crystal/");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/stone/");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/hero/");
                XmlConfigDatabase.GetConfigAccessor("data/config/weapons/heroes/");
                XmlConfigDatabase.GetConfigAccessor("data/config/layers/layers.xml");
                DebugProfileTimer.StaticResult();

                // The callback is passed to the fade with 3.0f as its second argument. The world
                // announcement appears only for worlds whose name is not _WORLD_UNKNOWN.
                GameController.Service<Fader>().BlinkFade(()=> {
					CameraEntity.current.SetAnimation(new CameraLoadAnimation());
					isCompleted = true;

					string world_name = WorldDefinitionManager.GetWorldName(GameController.instance.worldLoadInfo.uuid);
					if (world_name != "_WORLD_UNKNOWN")
					{
						if (isNullWorldData)
						{
							GameController.Service<AchievementService>().ProcessEvent("WORLD_DISCOVERED");
							GameController.Service<LevelNotificationService>().Show(T._("_DISCOVERED_TEXT") + " " + T._(world_name), "", 8.0f);
						}
						else
						{
							GameController.Service<LevelNotificationService>().Show(T._("_ALREADYDISCOVERED_TEXT") + " " + T._(world_name), "", 8.0f);
						}
					}

				}, 3.0f);
				this.isFirstTick = false;

			}

			if (this.isCompleted)
			{
				// Runs on any tick after the callback has set isCompleted, including the call that
				// returns 100. The player is found by the GameObject name Player.
				GameController.instance.streamController.AddTargetTransform(GameObject.Find("Player").transform);
				GameController.instance.streamController.ProcessTasksSync(0, 0);
			}

			// Returns 0 while waiting on the fade and 100 once done.
			return this.isCompleted ? 100 : 0;

		}

		public void SaveWorld()

		{	
			GameController.instance.SaveWorld();
		}

		public void InitMaps()
		{
			// Water drops to Fastest and shadow distance to 0 only for the map render. Both are
			// reset at the end, with every water set to High.
			TasharenWater[] waters = UnityEngine.Object.FindObjectsOfType<TasharenWater>();
			for (var i = 0; i < waters.Length; i++) waters[i].quality = TasharenWater.Quality.Fastest;

			var preShadowDist = QualitySettings.shadowDistance;
			QualitySettings.shadowDistance = 0f;

			Camera camera = GameObject.Find("Camera_render").GetComponent<Camera>();
			// The texture size is the world size rounded up to a power of two, so 1000 becomes
			// 1024. An orthographicSize of half the world size makes the view span the whole
			// world, and the camera sits above the world's centre at height 200.
			int sz = Mathf.NextPowerOfTwo(GameController.instance.worldFacade.worldSize);

			camera.targetTexture = new RenderTexture(sz, sz, 24, RenderTextureFormat.ARGB32);
			camera.orthographicSize = GameController.instance.worldFacade.worldSize / 2f;
			camera.transform.position = new Vector3(GameController.instance.worldFacade.worldSize / 2f, 200, GameController.instance.worldFacade.worldSize / 2f);
			camera.clearFlags = CameraClearFlags.Color;
			camera.backgroundColor = Color.black;
			camera.farClipPlane = 180;
			// Renders a single frame into the camera's target texture.
			camera.Render();



			// Create a temporary texture for rendering
			var tex = RenderTexture.GetTemporary(sz, sz, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
			// ReadPixels reads from RenderTexture.active, so the render is copied to a temporary
			// texture that is made active and then read into a CPU-side Texture2D.
			Graphics.Blit(camera.targetTexture, tex);
			// Create a texture that will be transferred 
			Texture2D texture_tiles = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
			RenderTexture.active = tex;
			texture_tiles.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
			texture_tiles.Apply();
			RenderTexture.ReleaseTemporary(tex);

			// The hero map takes the render texture itself, and the minimap takes the Texture2D
			// copy.
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().SetBackgroundImage(camera.targetTexture);

			GameController.Service<UIWindowServices>().GetWindow<UIMinimapWindow>().GetControl<UIMinimap>().SetBackgroundImage(texture_tiles);


			// The render camera is switched off after its single use.
			camera.gameObject.SetActive(false);
			QualitySettings.shadowDistance = preShadowDist;
			for (var i = 0; i < waters.Length; i++) waters[i].quality = TasharenWater.Quality.High;
		}

	}
}
