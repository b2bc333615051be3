/*
 * Drives one game session as a Unity component. It reads the profile's player table and the
 * world's save table, queues an ordered list of loader tasks, and in Update runs those tasks while
 * drawing preloader progress; once they are done, it ticks the registered services and game time
 * instead. Saving gathers state from the stream controller, services, world facade and map into
 * Hashtables written to the profile and world directories. Unloading clears caches, services,
 * events and scene objects so the game scene can be loaded again. Awake sets the static instance,
 * and Service<T> and the loader tasks reach the controller through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.IO;


using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.WorldGenerator;
using SydaVio.Helpers;
using SydaVio.Entities.Enemies;
using SydaVio.Zentevel.WorldStream;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Interfaces;
using SydaVio.Services;
using SydaVio.Core.LoaderTasks;
using SydaVio.Libs.TaskManager;
using SydaVio.Entities;
using SydaVio.Entities.Camera;
using SydaVio.NewScattering;
using SydaVio.Extensions;
using SydaVio.Entities.Player;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI;
using SydaVio.Main.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Main.Services;
using SydaVio.Main.Profile;
using SydaVio.Profile;
using SydaVio.UI.UISystem;
using Assets.Scripts.IngameMenu;

namespace SydaVio.Core
{
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Both caches are static, so they outlive a scene change; FullUnload clears them before
        /// another world is loaded.
        /// </summary>
        public static Dictionary<int, GameEntity> _entityCache = new Dictionary<int, GameEntity>();
        public static Dictionary<int, GameObject> _proxyCache = new Dictionary<int, GameObject>();

        public GameEntity god;

        public PlayerEntity playerEntity { get; set; }

        public ConfigDatabase database { get; set; }

        public InputService inputService { get; set; }

        public float gameTime { get; set; }

        public StreamController streamController;

        public SpatialHashMap<GameEntity> worldTree { get; set; }

        /// <summary>
        /// Set through Pause. While true, Update stops advancing gameTime, but services keep
        /// updating.
        /// </summary>
        public static bool isPaused = false;

        /// <summary>
        /// Reset destroys this facade's bundle and texture databases and then sets this field to
        /// null.
        /// </summary>
        public GameFacadeSingleton gameFacadeInstance = GameFacadeSingleton.Instance;

        /// <summary>
        /// Seconds since the preloader tip last changed; Update shows a new tip and resets this
        /// after 7 seconds.
        /// </summary>
        private float loadTime = 0;

        public readonly GameServiceManager serviceManager = new GameServiceManager();

        public Pooler pooler;

        public WorldFacade worldFacade;

        public WorldSaveData worldSaveData;

        public TaskService taskService;

        public static float heightStep = 6f;
        public static float pixelPerUnit = 0.01f;
        public static int terrainMaxTextureCount = 64;

        public Image InteractTimeIcon;

        private static readonly int VIEW_ID = 999;

        //! Game controller
        public static GameController instance;

        public WorldLoadInfo worldLoadInfo;

        public UserProfile currentProfile;

        /// <summary>
        /// Cleared at the start of InitializeLoading and set in Update on the frame the last loader
        /// task finishes.
        /// </summary>
        public static bool isLoaded = false;

        public string GetCurrentWorldDirectory()
        {
            return currentProfile.GetWorldDirectory(worldLoadInfo);
        }

        /// <summary>
        /// Marks this world as the profile's latest and saves the profiles before reading the save
        /// files. If data.dat does not yield a Hashtable, worldData stays null, and the room and
        /// terrain loader tasks then generate a new world instead of loading one.
        /// </summary>
        public void LoadWorld(UserProfile profile, WorldLoadInfo worldLoadInfo)
        {
            profile.latestWorldGUID = worldLoadInfo.uuid;
            UserProfileManager.GetInstance().Save();

            this.currentProfile = profile;
            this.worldLoadInfo = worldLoadInfo;

            // The player file path does not depend on the world, so the same player data is read
            // whichever world is loaded.
            this.worldSaveData.playerData = BinarySerializer.DeserializeCompressed(profile.GetDirectory(-1) + "player.dat") as System.Collections.Hashtable;
            this.worldSaveData.worldData = BinarySerializer.DeserializeCompressed(profile.GetWorldDirectory(worldLoadInfo) + "data.dat") as System.Collections.Hashtable;

            this.InitializeLoading();
        }

        public void CreateNetworkWorld(UserProfile profile, WorldLoadInfo worldLoadInfo, string roomName)
        {
            this.currentProfile = profile;
            this.worldLoadInfo = worldLoadInfo;

            this.worldSaveData.playerData = BinarySerializer.DeserializeCompressed(profile.GetDirectory(-1) + "player.dat") as System.Collections.Hashtable;
            this.worldSaveData.worldData = BinarySerializer.DeserializeCompressed(profile.GetWorldDirectory(worldLoadInfo) + "data.dat") as System.Collections.Hashtable;

            this.InitializeLoading(roomName);
        }

        /// <summary>
        /// Unlike the other two entry points, this sets neither worldLoadInfo nor the save tables,
        /// and it passes createMode false, which only TaskLoadScattering receives.
        /// </summary>
        public void LoadNetworkWorld(UserProfile profile, string roomName)
        {
            this.currentProfile = profile;

            this.InitializeLoading(roomName, false);
        }

        /// <summary>
        /// Builds worldTable for the world directory and playerTable for the profile directory. The
        /// stream controller, services, world facade and map each add their entries first, so those
        /// calls must come before the two SerializeCompressed calls that write the tables. The
        /// stream controller's GUID list goes to its own guids.db file.
        /// </summary>
        public void SaveWorld()
        {
            System.Collections.Hashtable worldTable = new System.Collections.Hashtable();
            worldTable.Add("playerPosition", playerEntity.transform.position.GetString());

            streamController.Save(worldTable);

            string chname = Path.Combine(this.GetCurrentWorldDirectory(), "guids.db");
            List<string> guids = streamController.GetAllGuids();
            BinarySerializer.SerializeCompressed(chname, guids);

            System.Collections.Hashtable playerTable = new System.Collections.Hashtable();

            SpaceStorage playerEntityStorage = new SpaceStorage();
            this.playerEntity.Save(playerEntityStorage);
            playerTable.Add("player", playerEntityStorage);
            playerTable.Add("gameTime", gameTime);

            // Services receive both tables and can write into either one.
            this.SaveServices(this.currentProfile.GetDirectory(-1), playerTable, worldTable);
            this.worldFacade.Save(this.currentProfile.GetDirectory(-1), worldTable);

            UIHeroWindow window = Service<UIWindowServices>().GetWindow<UIHeroWindow>();
            window.GetControl<UIMap>().Serialize(this.GetCurrentWorldDirectory() + "map.dat", worldTable);
            window.GetControl<UIMap>().SerializeFog(this.GetCurrentWorldDirectory() + "fog.png", worldTable);

            BinarySerializer.SerializeCompressed(this.currentProfile.GetWorldDirectory(worldLoadInfo) + "/data.dat", worldTable);
            BinarySerializer.SerializeCompressed(this.currentProfile.GetDirectory(-1) + "/player.dat", playerTable);

            // Runs last, so the summary and screenshot reflect the session as it was just saved.
            RenderSaveData();
        }

        /// <summary>
        /// Writes an uncompressed summary table to saveinfo.dat: world name, local time, tracked
        /// quest header and description, world GUID and player level. It then writes a screenshot
        /// 512 pixels wide to screen.png. The level falls back to "1" when playerEntity is null,
        /// and the quest fields are empty when nothing is tracked.
        /// </summary>
        public void RenderSaveData()
        {
            IQuestInterface quest = Service<QuestSystem.QuestSystem>().GetTrackingQuest();
            string saveinfoname = this.currentProfile.GetDirectory(-1) + "/saveinfo.dat";
            System.Collections.Hashtable saveDataInfo = new System.Collections.Hashtable();
            saveDataInfo.Add("currentworld", WorldDefinitionManager.GetWorldName(this.worldLoadInfo.uuid));
            saveDataInfo.Add("time", DateTime.Now.ToString("g"));
            saveDataInfo.Add("active_quest", quest == null ? "" : quest.GetHeaderWithoutTimer());
            saveDataInfo.Add("worldguid", this.worldLoadInfo.uuid);
            saveDataInfo.Add("playerlevel", this.playerEntity == null ? "1" : this.playerEntity.levelManager.GetLevel().ToString());
            saveDataInfo.Add("questdescription", quest == null ? "" : quest.GetDescription());
            BinarySerializer.Serialize(saveinfoname, saveDataInfo);
            
            //Render screenshot
            try
            {
                // The main camera renders once into a temporary 1280x800 target with depth of
                // field and blur switched off. Afterwards its previous target and both effect
                // states are restored, so the live view is unchanged.
                RenderTexture scaledRenderTexture = RenderTexture.GetTemporary(1280, 800);
                RenderTexture previusRT = Camera.main.targetTexture;

                DepthOfFieldScatter dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
                Blur blur = Camera.main.GetComponent<Blur>();
                bool dofWasEnabled = dofScatter.enabled;
                bool blurWasEnabled = blur.enabled;
                dofScatter.enabled = false;
                blur.enabled = false;

                Camera.main.targetTexture = scaledRenderTexture;
                Camera.main.Render();
                Camera.main.targetTexture = previusRT;

                dofScatter.enabled = dofWasEnabled;
                blur.enabled = blurWasEnabled;

                // The variable is reused to hold the active render texture, because ReadPixels
                // reads from RenderTexture.active and the old value must be restored afterwards.
                previusRT = RenderTexture.active;
                Texture2D rttex = new Texture2D(scaledRenderTexture.width, scaledRenderTexture.height, TextureFormat.RGB24, false);
                RenderTexture.active = scaledRenderTexture;
                rttex.ReadPixels(new Rect(0, 0, scaledRenderTexture.width, scaledRenderTexture.height), 0, 0);
                rttex.Apply();
                // Keeps the aspect ratio at a width of 512: for 1280x800 the height is 512 * 800 /
                // 1280 = 320.
                TextureScale.Bilinear(rttex, 512, (int)(512.0f * scaledRenderTexture.height / scaledRenderTexture.width));
                System.IO.File.WriteAllBytes(this.currentProfile.GetDirectory(-1) + "/screen.png", rttex.EncodeToPNG());

                RenderTexture.active = previusRT;
                RenderTexture.ReleaseTemporary(scaledRenderTexture);
            }
            catch (Exception ex)
            {
                // Any failure is only logged, such as a NullReferenceException when the main
                // camera lacks DepthOfFieldScatter or Blur. saveinfo.dat is already written by
                // then, but screen.png may not be.
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Saves and fully unloads the current world. It then registers a callback for when the
        /// game scene has loaded, which creates a new GameController object and loads the requested
        /// world with the current profile.
        /// </summary>
        public void SwitchWorld(WorldLoadInfo loadInfo)
        {
            this.SaveWorld();
            this.FullUnload();

            Preloader.instance.SetLevelLoadedCallback(() =>
            {
                GameObject gameControllerGO = new GameObject("GameController");
                GameController gameController = gameControllerGO.AddComponent<GameController>();

                UserProfile profile = UserProfileManager.instance.GetCurrentProfile();
                gameController.LoadWorld(profile, loadInfo);
            });
            Preloader.instance.LoadScene("game");
            AudioHelper.PostEvent("Play_Music");
        }

        public void OnApplicationQuit()
        {
        }

        /// <summary>
        /// Removes the device-change handler that InitializeLoading subscribes.
        /// </summary>
        public void OnDestroy()
        {
            InControl.InputManager.OnActiveDeviceChanged -= this.OnInputDeviceChanged;
        }

        /// <summary>
        /// Forwards the active input device to GlobalEvents under INPUT_DEVICE_CHANGED, with the
        /// device as the only parameter.
        /// </summary>
        public void OnInputDeviceChanged(InControl.InputDevice device)
        {
            GlobalEvents.Execute("INPUT_DEVICE_CHANGED", new object[] { device });
        }

        /// <summary>
        /// Stops all Wwise sounds, clears the caches, and unloads services, the stream controller
        /// and global events. It then resets static singletons and destroys this component. Next it
        /// deactivates root objects, hides the world camera effects and shows the preloader.
        /// Finally it unloads unused assets and forces a full garbage collection.
        /// </summary>
        public void FullUnload()
        {
            AkSoundEngine.StopAll();

            //Предварительная очистка всего
            _entityCache.Clear();
            _proxyCache.Clear();
            CameraEntity.current.enabled = false;

            this.UnloadServices();

            if (this.streamController != null)
            {
                this.streamController.StopAndUnload();
            }

            GlobalEvents.Unload();

            // Reset sets instance and gameFacadeInstance to null, so from here on nothing may go
            // through GameController.instance or Service<T>.
            this.Reset();

            // Unity destroys the component at the end of the frame, so the rest of this method
            // still runs.
            GameObject.Destroy(GameObject.FindObjectOfType<GameController>());

            // By default FindObjectsOfType returns only active objects, so the filter below only
            // sees objects that are still active.
            Transform[] transforms = GameObject.FindObjectsOfType<Transform>();

            Camera.main.GetComponent<GlobalFog>().enabled = false;

            var worldPaths = GameObject.Find("PathGameWorld");
            if (worldPaths != null)
            {
                Debug.Log("Dispose path");
                GameObject.Destroy(worldPaths);
            }

            // Only root objects are deactivated, which hides their whole hierarchies. Roots
            // holding a CodeLoader, named _Camera or WwiseGlobal, or tagged Global stay active.
            transforms.Where(x => x.parent == null && 
                x.GetComponent<CodeLoader>() == null && 
                                  x.name != "_Camera" &&
                                  !x.CompareTag("Global") && 
                                  x.name != "WwiseGlobal").ToList().ForEach(x =>
                    {
                        x.gameObject.SetActive(false);
                    });

            
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            Camera.main.backgroundColor = Color.black;
            // The main camera needs at least two children, or GetChild throws.
            Camera.main.transform.GetChild(0).gameObject.SetActive(false);
            Camera.main.transform.GetChild(1).gameObject.SetActive(false);

            //Enable loader
            Preloader.instance.gameObject.SetActive(true);
            Resources.UnloadUnusedAssets();
            // Collects all generations and then waits for finalizers, so memory from the unloaded
            // world is reclaimed before the next load begins.
            System.GC.Collect(2, System.GCCollectionMode.Forced);
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Queues loader tasks in a fixed order for Update to run. The order matters: for instance,
        /// TaskLoadCreateRooms and TaskLoadCreateTerrain read worldFacade and choose between
        /// loading and generating by whether worldSaveData.worldData is null.
        /// </summary>
        public void InitializeLoading(string roomName = null, bool createMode = true)
        {
            isLoaded = false;
            GlobalEvents.Unload();
            InControl.InputManager.OnActiveDeviceChanged += this.OnInputDeviceChanged;

            if (this.worldSaveData != null && this.worldSaveData.playerData != null)
            {
                // SaveWorld stores gameTime as a float, and this unboxing cast depends on that; a
                // missing key makes the cast throw.
                this.gameTime = (float)this.worldSaveData.playerData["gameTime"];
            }

            this.taskService = new TaskService(200);
            this.taskService.AddTask(new TaskLoadHashes());
            this.taskService.AddTask(new TaskLoadDatabase());
            this.taskService.AddTask(new TaskLoadWorldFacade());
            this.taskService.AddTask(new TaskLoadMegaConsoleAndInput());
            this.taskService.AddTask(new TaskLoadServices());
            this.taskService.AddTask(new TaskLoadIconService());
            this.taskService.AddTask(new TaskLoadStreamController());
            this.taskService.AddTask(new TaskLoadCreatePools()); // Пулы объектов
            this.taskService.AddTask(new TaskLoadCreateFXManager());
            this.taskService.AddTask(new TaskLoadCreateRooms()); // Создание комнат
            this.taskService.AddTask(new TaskLoadCreateTerrain()); // Создание терайна
            this.taskService.AddTask(new TaskLoadScattering(createMode));
            this.taskService.AddTask(new TaskLoadGrid());
            this.taskService.AddTask(new TaskLoadWorldEdges());
            this.taskService.AddTask(new TaskLoadCameraWorldSettings());
            this.taskService.AddTask(new TaskLoadCreatePhysics());
            this.taskService.AddTask(new TaskLoadPlayer());
            this.taskService.AddTask(new TaskVolumeFadeMusic());
            this.taskService.AddTask(new TaskCreateGod());
            this.taskService.AddTask(new TaskSetupDefaultLevel());
            this.taskService.AddTask(new TaskLoadFinalize());

            // The total is fixed here; Update uses it to turn the count of remaining tasks into
            // overall progress.
            this.loadTaskCount = this.taskService.GetCount();

            GameObject.Find("preloader-tip").GetComponent<Text>().enabled = false;
        }

        void Awake()
        {
            instance = this;
            this.worldSaveData = new WorldSaveData();
        }

        public void Reset()
        {
            this.gameFacadeInstance.bundleDatabase.Destroy();
            this.gameFacadeInstance.textureDatabase.Destroy();
            instance = null;
            this.gameFacadeInstance = null;
            ConfigDatabase.instance = null;
            CameraDamage.current = null;
            CameraEntity.current = null;
            CameraEntity._camera = null;
            UIMapInterface.inst = null;
        }

        public void OnGUI()
        {
            MegaConsole.OnGUI();
        }

        /// <summary>
        /// Picks one of 16 keys, _PRELOAD_TIP_0 to _PRELOAD_TIP_15, because the integer
        /// Random.Range excludes its upper bound.
        /// </summary>
        public void SetRandomTip()
        {
            int index = UnityEngine.Random.Range(0, 16);

            string tipText = TranslationsDataBase.GetString("_PRELOAD_TIP_" + index.ToString(), true);
            GameObject.Find("preloader-tip").GetComponent<Text>().enabled = true;
            GameObject.Find("preloader-tip").GetComponent<Text>().text = tipText;
        }

        /// <summary>
        /// While tasks remain, each frame runs one task step and redraws the preloader bar,
        /// tracker, image brightness and percentage. After that, the frame advances game time and
        /// services instead.
        /// </summary>
        void Update()
        {
            if (taskService.IsHaveTasks())
            {
                this.loadTime += Time.deltaTime;
                if (this.loadTime > 7.0f)
                {
                    this.SetRandomTip();
                    this.loadTime = 0;
                }

                if (Service<Fader>() != null)
                {
                    Service<Fader>().Update();
                }

                // Each task gets an equal share of the bar. With 21 tasks and 5 done, each share
                // is about 0.0476 and the done part is about 0.238. A current task at 50 adds 0.5
                // * 0.0476, about 0.024, for roughly 0.262 in total.
                float task_count = (1.0f / loadTaskCount);
                float current_task_index = task_count * (loadTaskCount - taskService.GetCount());
                IGreenTask current_task = taskService.GetCurrentTask();
                int progress = taskService.Update();

                // The step's returned progress counts as a percentage of the current task's share.
                float progressCorrect = ((float)progress / 100 * task_count);

                GameObject.Find("preloader-fill").GetComponent<Image>().fillAmount = current_task_index + progressCorrect;
                RectTransform t = GameObject.Find("preloader-progress-bar").GetComponent<RectTransform>();

                Vector2 barSize = new Vector2(551, 0);
                Vector3 trackerPos = GameObject.Find("preloader-tracker").GetComponent<RectTransform>().anchoredPosition;
                // The tracker moves across a 551-unit bar centred on zero, shifted left by 30: at
                // 0 progress it sits at x = -305.5, and at 1 it sits at 245.5.
                trackerPos.x = -barSize.x / 2 + (current_task_index + progressCorrect) * (barSize.x) - (30);
                GameObject.Find("preloader-tracker").GetComponent<RectTransform>().anchoredPosition = trackerPos;

                // Because sine runs from -1 to 1, the brightness pulses between 0.6 and 1.0 as
                // progress rises.
                float brightness = (Mathf.Sin((current_task_index + progressCorrect) * 10)) * 0.2f + 0.8f;
                GameObject.Find("preloader-image").GetComponent<Image>().color = new Color(brightness, brightness, brightness, 1.0f);

                int progressPerc = Mathf.RoundToInt((current_task_index + progressCorrect) * 100);
                string progressText = progressPerc.ToString();

                // Pads single digits, so 7 shows as 07%.
                if (progressText.Length < 2) progressText = "0" + progressText;

                GameObject.Find("preloader-text").GetComponent<Text>().text = progressText + "%";

                // Checked again after this frame's task step. On the finishing frame this hides
                // the preloader, ticks services once, and writes the save summary and screenshot
                // before setting isLoaded.
                if (!taskService.IsHaveTasks())
                {
                    GameObject.Find("ui-preloader-window").SetActive(false);
                    taskService.DebugReport();

                    this.serviceManager.Update();
                    GameController.instance.RenderSaveData();
                    GameController.isLoaded = true;
                }
            }
            else
            {
                // After loading, services update every frame, and the shared enemy call-friend
                // timeout counts down. It only stops once it is at or below zero, so it can end
                // slightly negative.
                if (this.serviceManager != null)
                {
                    if (!GameController.isPaused)
                        this.gameTime += Time.deltaTime;
                    this.serviceManager.Update();

                    if (EnemyEntity.globalCallFriendTimeout > 0)
                    {
                        EnemyEntity.globalCallFriendTimeout -= Time.deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// Service late updates begin only once every loader task has finished.
        /// </summary>
        public void LateUpdate()
        {
            if (!taskService.IsHaveTasks())
            {
                if (this.serviceManager != null)
                {
                    this.serviceManager.LateUpdate();
                }
            }
        }

        /// <summary>
        /// Goes through the static instance, so it throws a NullReferenceException before any
        /// controller has woken or after Reset has cleared instance.
        /// </summary>
        public static T Service<T>() where T : class, IGameService
        {
            return instance.serviceManager.GetService<T>();
        }

        public void UnloadServices()
        {
            this.serviceManager.UnloadServices();
        }

        public void SaveServices(string directoryName, System.Collections.Hashtable dt, System.Collections.Hashtable dtWorld)
        {
            this.serviceManager.Serialize(directoryName, dt, dtWorld);
        }

        /// <summary>
        /// Static, so callers need no controller; GAME_PAUSED subscribers receive the new flag as
        /// the only parameter.
        /// </summary>
        public static void Pause(bool flag)
        {
            isPaused = flag;
            GlobalEvents.Execute("GAME_PAUSED", new object[] { flag });
        }

        private int loadTaskCount;
    }
}
