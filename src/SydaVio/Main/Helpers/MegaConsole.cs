/*
 * Runs a static debug console with Unity's immediate-mode GUI. The back-quote key opens and closes
 * it. Init fills two dictionaries keyed by menu label: one holds each page's draw function and the
 * other an optional setup function. On each OnGUI call, the console draws one button per label. A
 * click runs that label's setup and stores the label in `selected`, and the stored page is then
 * drawn on every later call until the console closes. Opening the console pushes a "console" input
 * frame and every way of closing it removes that frame. Init must run before AddFunc or OnGUI,
 * because both dictionaries are null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SydaVio.Components;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Extensions;
using SydaVio.Profile;
using SydaVio.Services;
using UnityEngine;
using Assets.Scripts.IngameMenu;

namespace SydaVio.Main.Helpers
{
    public static class MegaConsole
    {
        /// <summary>
        /// Shares its keys with guiFunc, because AddFunc always writes both; values may be null
        /// when a page needs no setup.
        /// </summary>
        private static Dictionary<string, Func<int>> initFunc;
        private static Dictionary<string, Func<int>> guiFunc;
        /// <summary>
        /// An empty string means no page is selected, so OnGUI draws only the menu column.
        /// </summary>
        private static string selected = "";
        private static bool Visible;
        /// <summary>
        /// Latches the back-quote press so the console toggles once per press. GetKeyDown can
        /// report true to every OnGUI call made within one frame; the latch stays set until the
        /// key-up resets it.
        /// </summary>
        private static bool DownBackQuote;
        /// <summary>
        /// Holds one slider value per AudioGUI label, in the same order: four start at 50, the last
        /// at 100, and all stay within the slider's 0–100 range.
        /// </summary>
        private static float[] audioValues = new float[5] {50, 50, 50, 50, 100};
        private static string m_CutsceneName = "";
        /// <summary>
        /// Master switch; while false, OnGUI returns at once, so the console can neither open nor
        /// draw.
        /// </summary>
        public static bool enabled;

        public static bool IsVisible()
        {
            return Visible;
        }

        /// <summary>
        /// Recreates both dictionaries, so pages added through AddFunc before this call are
        /// dropped.
        /// </summary>
        public static void Init()
        {
            initFunc = new Dictionary<string, Func<int>>();
            guiFunc = new Dictionary<string, Func<int>>();

            AddFunc("Audio", AudioGUI);
            AddFunc("Save world", SaveGUI);
            AddFunc("Travel to world", LoadGUI, LoadInit);
            AddFunc("Create object", DrawCreateEntityInWorld, InitCreateEntityInWorld);
            AddFunc("Remove object", DrawDestroyEntityInWorld);
            AddFunc("Player Effects", ApplyEffectGUI);
            AddFunc("Respawn/Time", DrawTimeManagerGUI);
            AddFunc("Player state", DrawPlayerStateGUI);
        }

        /// <summary>
        /// Each label is used both as the slider caption and as the sound-engine RTPC name. Every
        /// draw call sends all five values, whether or not a slider moved.
        /// </summary>
        public static int AudioGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(250));
            string[] labels = new[] {"AmbientVolume", "CommonVolume", "MusicVolume", "SoundVolume", "Pitching"};
            for (int i = 0; i < labels.Length; i++)
            {
                var sound = labels[i];

                GUILayout.BeginHorizontal();
                GUILayout.Label(sound, GUILayout.Width(200));
                audioValues[i] = GUILayout.HorizontalSlider(audioValues[i], 0, 100, GUILayout.Width(50));
                AkSoundEngine.SetRTPCValue(sound, audioValues[i]);
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Format placeholders {0}–{7} line up with the eight arguments below, so adding a field
        /// means extending both the string and the argument list in the same order.
        /// </summary>
        public static int DrawPlayerStateGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(350));

            string playerState = "IsEntityEnabled: {0}\r\nCharacter: {1}\r\nCharacterEnabled: {2}\r\nActionMachine: {3}\r\nCharacterActive: {4}\r\nCharacterLock: {5}\r\nCharacterLockTime: {6}\r\nInputLayer: {7}";

            var cur = GameController.instance.playerEntity.GetCurrentCharacter();
            GUILayout.Label(
                string.Format(playerState,
                    GameController.instance.playerEntity.isEnabled,
                    cur.name,
                    cur.isEnabled && cur.enabled,
                    string.Join(",", cur.GetActionsString()),
                    cur.isActive,
                    cur.GetComponent<PlayerController>().Lock,
                    cur.GetComponent<PlayerController>().lockTime,
                    GameController.instance.inputService.currentLayer));
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// The toggle writes straight into a static flag on TimeManagerComponent, so its state
        /// survives closing the console.
        /// </summary>
        public static int DrawTimeManagerGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(250));
            TimeManagerComponent.fastMode = GUILayout.Toggle(TimeManagerComponent.fastMode, "Instant mode");
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Keeps the effect list's scroll offset between draw calls, because the GUI returns it
        /// fresh on every call.
        /// </summary>
        private static Vector2 effectScrolling = Vector2.zero;

        /// <summary>
        /// Lists the current character's active effects by name, skipping the list when it is null.
        /// It then shows a sorted button for every section of the "damageeffects" table, and
        /// clicking one adds that effect to the character.
        /// </summary>
        public static int ApplyEffectGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(150));
            var active = GameController.instance.playerEntity.GetCurrentCharacter()
                .GetComponent<DamageEffectProcessor>().GetActiveEffects();
            if (active != null)
            {
                for (int i = 0; i < active.Count; i++)
                {
                    GUILayout.Label(active[i].GetName());
                }
            }
            effectScrolling = GUILayout.BeginScrollView(effectScrolling, GUILayout.Width(400));
            var names = ConfigDatabase.instance.GetTable("damageeffects").GetSectionNames().OrderBy(x => x);
            foreach (var name in names)
            {
                if (GUILayout.Button(name))
                {
                    GameController.instance.playerEntity.GetCurrentCharacter()
                        .GetComponent<DamageEffectProcessor>().AddEffect(name);
                }
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Re-registering an existing name replaces both entries instead of letting Dictionary.Add
        /// throw on the duplicate key. Init must have run first.
        /// </summary>
        public static void AddFunc(string name, Func<int> gui, Func<int> init = null)
        {
            if (initFunc.ContainsKey(name))
                initFunc.Remove(name);
            if (guiFunc.ContainsKey(name))
                guiFunc.Remove(name);

            initFunc.Add(name, init);
            guiFunc.Add(name, gui);
        }


        /// <summary>
        /// The console input frame lives on the input stack only while Visible is true, because
        /// both branches below keep that pairing.
        /// </summary>
        public static void OnGUI()
        {
            if (!enabled)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.BackQuote) && DownBackQuote == false)
            {
                Visible = !Visible;
                if (Visible == false)
                {
                    // Clearing the selection means the next open shows only the menu, so no page's
                    // draw code runs unseen.
                    selected = "";
                    Libs.Input.InputService.adaptiveControll.RemoveFrame("console");
                }
                else
                {
                    Libs.Input.InputService.adaptiveControll.PushFrame("console");
                }
                DownBackQuote = true;
            }

            // Releasing the key re-arms the latch so the next press can toggle again.
            if (Input.GetKeyUp(KeyCode.BackQuote))
                if (DownBackQuote == true) DownBackQuote = false;

            if (Visible)
            {
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical(GUILayout.Width(200));
                foreach (string key in guiFunc.Keys)
                {
                    if (GUILayout.Button(key))
                    {
                        // The setup runs on every click, even for the page already selected, so a
                        // page such as the world list rescans each time it is chosen.
                        if (initFunc[key] != null) initFunc[key]();
                        selected = key;
                    }
                }

                GUILayout.EndVertical();

                // The draw function's return value is ignored. A page picked on this call is drawn
                // in the same call, which is why SaveGUI runs right after its button is clicked.
                if (guiFunc.ContainsKey(selected)) guiFunc[selected]();
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Lets you type a cutscene name and, with the button, records the player's position and a
        /// look-at point in the XML file of the room under the player. The look-at point is one
        /// unit ahead along the player's forward direction. For the name "intro", the tags are
        /// "cutscene_intro_start" and "cutscene_intro_look". If no room is found, nothing is
        /// written and the typed name is kept.
        /// </summary>
        public static int DrawCreateCutscene()
        {
            GUILayout.BeginVertical(GUILayout.Width(250));
            m_CutsceneName = GUILayout.TextField(m_CutsceneName);
            if (GUILayout.Button("Create on player pos"))
            {
                string tag_s = "cutscene_" + m_CutsceneName + "_start";
                string tag_e = "cutscene_" + m_CutsceneName + "_look";
                float x = GameController.instance.playerEntity.cachedTransform.position.x;
                float z = GameController.instance.playerEntity.cachedTransform.position.z;
                var room = GameController.instance.worldFacade.roomDistribution.GetRoom(x, z);
                if (room != null)
                {
                    // load room data
                    string room_path = PathUtils.GetPath(room.GetXmlPath());
                    XmlDocument document = new XmlDocument();
                    document.Load(room_path);
                    // A room file without a places node gets one appended, so the two place
                    // entries always have a parent.
                    XmlNode places = document.DocumentElement.SelectSingleNode("places");
                    if (places == null)
                    {
                        places = document.CreateNode(XmlNodeType.Element, "places", "");
                        document.DocumentElement.AppendChild(places);
                    }
                    // modify
                    Vector2 forw = GameController.instance.playerEntity.GetPosition();
                    Vector3 look_3 = GameController.instance.playerEntity.cachedTransform.position +
                                     GameController.instance.playerEntity.cachedTransform.forward;
                    // The Vector2 keeps world x in its x and world z in its y, so both points are
                    // in the same ground-plane form as the player position.
                    Vector2 look = new Vector3(look_3.x, look_3.z);
                    // Both points are converted to room-relative coordinates before they are
                    // written, because the x and y attributes are stored per room.
                    forw = GameController.instance.worldFacade.TransformToRoomPosition(forw, room);
                    look = GameController.instance.worldFacade.TransformToRoomPosition(look, room);
                    places.AppendChildFast("place",
                        new Dictionary<string, string>
                        {
                            {"tag", tag_s},
                            {"x", forw.x.ToString()},
                            {"y", forw.y.ToString()}
                        });
                    places.AppendChildFast("place",
                        new Dictionary<string, string>
                        {
                            {"tag", tag_e},
                            {"x", look.x.ToString()},
                            {"y", look.y.ToString()}
                        });
                    // save
                    document.Save(room_path);
                    // The cutscene is created only after the room file is saved, so its start and
                    // look tags already exist on disk.
                    GameController.Service<CutSceneService>().CreateCutscene_Editor(m_CutsceneName, tag_s, tag_e);
                    m_CutsceneName = "";
                }
            }
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Filled by LoadInit and read by LoadGUI; it stays null until the world page's setup has
        /// run once.
        /// </summary>
        private static string[] allWorlds;

        /// <summary>
        /// Builds entries in two forms: "uuid---xml" for each world already in the current profile,
        /// and "NEW---path" for each XML file in the worlds config folder. In the second form, the
        /// root path is stripped from the file path. ChangeWorld later splits these entries on
        /// "---".
        /// </summary>
        public static int LoadInit()
        {
            var found = new List<string>(UserProfileManager.instance.GetCurrentProfile().GetWorldManager().GetUUIDArray());
           
            for (var i = 0; i < found.Count; i++)
            {
                    found[i] = found[i] + "---" +
                               UserProfileManager.instance.GetCurrentProfile().GetWorldManager().GetByUUID(found[i])
                                   .xml;
            }

            string[] files = System.IO.Directory.GetFiles(PathUtils.GetPath("data/config/worlds"), "*.xml");
            foreach (var file in files)
            {
                found.Add("NEW---" + file.Replace(PathUtils.GetRootPath(), ""));
            }
            allWorlds = found.ToArray();
            // The -1 return value is not read by OnGUI.
            return -1;
        }

        /// <summary>
        /// Splits the entry on "---": a first part of "NEW" registers the file path under a freshly
        /// generated GUID, and any other first part is treated as a UUID. The current world is
        /// saved and fully unloaded first. The callback then builds a new GameController once the
        /// "game" scene has loaded, and loads the chosen world with the current profile.
        /// </summary>
        public static void ChangeWorld(string value)
        {
            string[] data = value.Split(new[] {"---"}, StringSplitOptions.None);
            GameController.instance.SaveWorld();
            GameController.instance.FullUnload();
            Preloader.instance.SetLevelLoadedCallback(delegate()
            {
                var go = new GameObject();
                var gc = go.AddComponent<GameController>();
                var profile = UserProfileManager.instance.GetCurrentProfile();
                WorldLoadInfo worldInfo;
                if (data[0] == "NEW")
                {
                    worldInfo = profile.GetWorldManager().RegisterWorld(data[1], Guid.NewGuid().ToString());
                }
                else
                {
                    worldInfo = profile.GetWorldManager().GetByUUID(data[0]);
                }
                gc.LoadWorld(profile, worldInfo);
            });
            Preloader.instance.LoadScene("game");
        }
        /// <summary>
        /// Follows the same save, unload and reload flow as ChangeWorld. Here `value` is always the
        /// UUID, and it is registered under worldName only when the profile does not already
        /// contain it.
        /// </summary>
        public static void TravelToWorld(string worldName, string value)
        {
            GameController.instance.SaveWorld();
            GameController.instance.FullUnload();
            Preloader.instance.SetLevelLoadedCallback(delegate()
            {
                var go = new GameObject();
                var gc = go.AddComponent<GameController>();
                var profile = UserProfileManager.instance.GetCurrentProfile();
                WorldLoadInfo worldInfo;
                if (profile.GetWorldManager().IsContainsUUID(value) == false)
                {
                    worldInfo = profile.GetWorldManager().RegisterWorld(worldName, value);
                }
                else
                {
                    worldInfo = profile.GetWorldManager().GetByUUID(value);
                }
                gc.LoadWorld(profile, worldInfo);
            });
            Preloader.instance.LoadScene("game");
        }

        /// <summary>
        /// Draws nothing until LoadInit has filled allWorlds. A click closes the console and
        /// removes its input frame before ChangeWorld, because ChangeWorld unloads the current
        /// scene.
        /// </summary>
        public static int LoadGUI()
        {
            if (allWorlds != null)
            {
                GUILayout.BeginVertical(GUILayout.Width(150));
                for (var i = 0; i < allWorlds.Length; i++)
                {
                    if (GUILayout.Button(allWorlds[i]))
                    {
                        Visible = false;
                        selected = "";
                        Libs.Input.InputService.adaptiveControll.RemoveFrame("console");
                        ChangeWorld(allWorlds[i]);
                    }
                }
                GUILayout.EndVertical();
            }
            return -1;
        }

        /// <summary>
        /// Saves on the same call in which its button is clicked. It then closes the console and
        /// clears `selected`, so the save does not repeat on the next draw call.
        /// </summary>
        public static int SaveGUI()
        {
            GameController.instance.SaveWorld();
            Visible = false;
            selected = "";
            Libs.Input.InputService.adaptiveControll.RemoveFrame("console");
            return -1;
        }

        /// <summary>
        /// On a left-button mouse-down event, casts a ray up to 100 units from the main camera
        /// through the cursor. It then climbs from the hit object to the nearest GameEntity and
        /// unlocks its path radius before destroying it. A miss, or a hit with no GameEntity above
        /// it, does nothing.
        /// </summary>
        private static int DrawDestroyEntityInWorld()
        {
            GUILayout.Label("REMOVE MODE: CLICK CAREFULLY!");
            if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
            {
                RaycastHit hit;
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100f))
                {
                    var entity = FindGameEntity(hit.transform.gameObject);
                    if (entity != null)
                    {
                        entity.transform.LockPathByRadius(false);
                        EntityFactory.Destroy(entity, false);
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Checks the object itself first and then each parent in turn, returning the first
        /// GameEntity found, or null once the root is passed.
        /// </summary>
        public static GameEntity FindGameEntity(GameObject obj)
        {
            GameEntity ge = obj.GetComponent<GameEntity>();
            if (ge != null) return ge;
            if (obj.transform.parent != null)
                return FindGameEntity(obj.transform.parent.gameObject);
            return null;
        }
        private static string SelectEntityName = "";
        /// <summary>
        /// The number of copies spawned per click, kept between 1 and 100 by the slider.
        /// </summary>
        private static int countCreate = 1;

        /// <summary>
        /// These four lists are the visible choices; InitCreateEntityInWorld fills them in full and
        /// Find replaces them with filtered subsets.
        /// </summary>
        private static List<string> buildingsList;
        private static List<string> enemiesList;
        private static List<string> natureList;
        private static List<string> effectList;

        private static bool buildingsVisibleFlag;
        private static bool enemiesVisibleFlag;
        private static bool natureVisibleFlag = true;
        private static bool effectVisibleFlag;

        public static string stringToEdit = "";
        private static Vector2 ScrollEntityList;
        /// <summary>
        /// A value of 0 means no level entry is passed to spawned entities.
        /// </summary>
        private static int enemyLevel = 0;

        /// <summary>
        /// Loads the section names of four database tables, sorted except for effects; enemies are
        /// limited to names containing "Entity". It also resets the selection, the scroll position
        /// and the count to 1.
        /// </summary>
        private static int InitCreateEntityInWorld()
        {
            buildingsList = new List<string>();
            buildingsList.AddRange(GameController.instance.database.GetTable("buildings").SectionNamesToArray().OrderBy(x => x));

            enemiesList = new List<string>();
            enemiesList.AddRange(
                GameController.instance.database.GetTable("enemies").SectionNamesToArray().Where(x => x.Contains("Entity")).OrderBy(x => x));

            natureList = new List<string>();
            natureList.AddRange(GameController.instance.database.GetTable("nature").SectionNamesToArray().OrderBy(x => x));

            effectList = new List<string>();
            effectList.AddRange(GameController.instance.database.GetTable("effects").SectionNamesToArray());

            SelectEntityName = "";
            ScrollEntityList = Vector2.zero;
            countCreate = 1;
            return 0;
        }

        /// <summary>
        /// Keeps names that contain `word` as a case-sensitive substring; unlike the full load, the
        /// results are not sorted. The "Entity" condition on enemies still applies, and the
        /// selection, scroll position and count are reset the same way.
        /// </summary>
        private static int Find(string word)
        {
            buildingsList.Clear();
            buildingsList.AddRange(
                GameController.instance.database.GetTable("buildings").SectionNamesToArray().Where(x => x.Contains(word)));

            enemiesList.Clear();
            enemiesList.AddRange(
                GameController.instance.database.GetTable("enemies")
                    .SectionNamesToArray()
                    .Where(x => x.Contains("Entity") && x.Contains(word)));

            natureList.Clear();
            natureList.AddRange(
                GameController.instance.database.GetTable("nature").SectionNamesToArray().Where(x => x.Contains(word)));

            effectList.Clear();
            effectList.AddRange(
                GameController.instance.database.GetTable("effects").SectionNamesToArray().Where(x => x.Contains(word)));

            SelectEntityName = "";
            ScrollEntityList = Vector2.zero;
            countCreate = 1;
            return 0;
        }

        /// <summary>
        /// When true, the selected name survives a placement, so repeated clicks keep spawning it.
        /// </summary>
        private static bool MultiDraw;

        /// <summary>
        /// Draws the spawn settings, the filter and four collapsible name groups, and highlights
        /// the selected name in green. It places entities on a left click on the terrain, with a
        /// one-second cooldown between placement attempts.
        /// </summary>
        private static int DrawCreateEntityInWorld()
        {
            GUILayout.BeginVertical();
            GUILayout.Label("Selected:" + SelectEntityName + " click on terrain to create");
            MultiDraw = GUILayout.Toggle(MultiDraw, "Multi Click Mode");
            GUILayout.Label("Count:" + countCreate);
            // The slider returns a float that is truncated to an int, so the count stays a whole
            // number from 1 to 100.
            countCreate = (int) GUILayout.HorizontalSlider(countCreate, 1, 100);
            if (enemiesVisibleFlag)
            {
                GUILayout.Label("Enemy level: " + enemyLevel);
                // Shown only while the enemies group is open, but the chosen level still applies
                // to any entity spawned later, including non-enemies.
                enemyLevel = (int) GUILayout.HorizontalSlider(enemyLevel, 0, GameController.Service<Main.Services.LevelService>().maxLevel);
            }
            GUILayout.Label("Filter:");
            // The text is limited to 200 characters, and the lists are rebuilt only when the text
            // changes. A non-empty change filters through Find, and clearing the text restores the
            // full sorted lists.
            var t = GUILayout.TextArea(stringToEdit, 200);
            if (!string.IsNullOrEmpty(t) && stringToEdit != t)
            {
                Find(t);
                stringToEdit = t;
            }
            else if (string.IsNullOrEmpty(t) && stringToEdit != t)
            {
                InitCreateEntityInWorld();
                stringToEdit = t;
            }

            ScrollEntityList = GUILayout.BeginScrollView(ScrollEntityList, GUILayout.Width(400));
            // Saves the default background colour so it can be restored after each button, which
            // keeps the green highlight on the selected entry only.
            var backU = GUI.backgroundColor;

            natureVisibleFlag = GUILayout.Toggle(natureVisibleFlag, "nature");
            if (natureVisibleFlag)
            {
                for (var i = 0; i < natureList.Count; i++)
                {
                    if (SelectEntityName == natureList[i])
                        GUI.backgroundColor = Color.green;
                    if (GUILayout.Button(natureList[i]))
                    {
                        SelectEntityName = natureList[i];
                        
                    }
                    GUI.backgroundColor = backU;
                }
            }

            buildingsVisibleFlag = GUILayout.Toggle(buildingsVisibleFlag, "buildings");
            if (buildingsVisibleFlag)
            {
                for (var i = 0; i < buildingsList.Count; i++)
                {
                    if (SelectEntityName == buildingsList[i])
                        GUI.backgroundColor = Color.green;
                    if (GUILayout.Button(buildingsList[i]))
                    {
                        SelectEntityName = buildingsList[i];
                        
                    }
                    GUI.backgroundColor = backU;
                }
            }

            enemiesVisibleFlag = GUILayout.Toggle(enemiesVisibleFlag, "enemies");
            if (enemiesVisibleFlag)
            {
                for (var i = 0; i < enemiesList.Count; i++)
                {
                    if (SelectEntityName == enemiesList[i])
                        GUI.backgroundColor = Color.green;
                    if (GUILayout.Button(enemiesList[i]))
                    {
                        SelectEntityName = enemiesList[i];
                        
                    }
                    GUI.backgroundColor = backU;
                }
            }

            effectVisibleFlag = GUILayout.Toggle(effectVisibleFlag, "effects");
            if (effectVisibleFlag)
            {
                for (var i = 0; i < effectList.Count; i++)
                {
                    if (SelectEntityName == effectList[i])
                        GUI.backgroundColor = Color.green;
                    if (GUILayout.Button(effectList[i]))
                    {
                        SelectEntityName = effectList[i];
                        
                    }
                    GUI.backgroundColor = backU;
                }
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            // Each call subtracts Time.deltaTime from the cooldown, and placement is allowed again
            // only once that total reaches 1 second.
            if (waitEntityTime <= 0)
            {
                // GUI.changed being false ignores clicks that went to a console control on this
                // event. The placement also needs terrain to exist, the left button to have just
                // been pressed, and a name to be selected.
                if (GameController.instance.worldFacade != null && 
                    GameController.instance.worldFacade.terrainGenerator.GetTerrain() != null && !GUI.changed &&
                    Input.GetMouseButtonDown(0) && !string.IsNullOrEmpty(SelectEntityName))
                {
                    RaycastHit hit;
                    var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    var terrainCollider =
                        GameController.instance.worldFacade.terrainGenerator.GetTerrain().GetComponent<TerrainCollider>();
                    // The ray is tested only against the terrain collider, with no distance limit,
                    // so other scene objects cannot block placement.
                    if (terrainCollider.Raycast(ray, out hit, float.PositiveInfinity))
                    {
                        // One Hashtable is shared by every copy; it carries "internal_level" only
                        // when the level is above 0.
                        Hashtable go = new Hashtable();
                        if (enemyLevel > 0)
                        {
                            go.Add("internal_level", enemyLevel);
                        }
                        // All copies are created at the same hit point.
                        for (var i = 0; i < countCreate; i++)
                        {
                            EntityFactory.CreateInWorld(SelectEntityName, hit.point, go);
                            
                        }
                    }
                    // The selection is cleared and the cooldown starts even when the ray missed
                    // the terrain.
                    if (!MultiDraw)
                        SelectEntityName = "";
                    waitEntityTime = 1;
                }
            }
            else
            {
                waitEntityTime -= Time.deltaTime;
            }
            return 0;
        }

        /// <summary>
        /// Seconds left before the next placement; 0 allows one at once.
        /// </summary>
        private static float waitEntityTime = 0;
    }
}
