/*
 * Runs the main menu. InitServices sets up input, reads the language from settings.ini, makes sure
 * a profile manager exists, attaches the window components and starts the global audio. Awake then
 * ensures a "test" profile exists, shows the version and can jump straight to a preloaded room. It
 * also routes MAIN_MENU_BUTTON_CLICKED ids to ProcessClick. Actions that leave the menu store a
 * closure in callback and set timeout to 0.1 s, and Update runs the closure once. The closure
 * registers a loaded-scene callback with Preloader and then loads a scene.
 */
using System;
using System.IO;
using SydaVio.Profile;
using SydaVio.UI.UISystem.OptionsMenu;
using UnityEngine;
using UnityEngine.UI;
using SydaVio.UI.UISystem.StoryWindow;
using SydaVio.Helpers;
using System.Collections.Generic;
using Assets.Scripts.IngameMenu;
using SydaVio;
using SydaVio.Core;
using SydaVio.Libs.Input;
using SydaVio.Main.UI.UISystem;
using SydaVio.UI.UISystem.LoadWindow;
using SydaVio.UI.UISystem.MainMenuWindow;

namespace SydaVio.Menu{
	public class NewMenuController : MonoBehaviour{
        /// <summary>
        /// Pending scene transition, run by Update when timeout expires; each new action replaces
        /// the previous one.
        /// </summary>
        private Action callback;
        private UIOptionsWindow optionsWindowController;
        private UIMainMenuWindow mainMenuWindow;
        private UIDialogueWindow dialogueWindow;
        private UIMenuTitles titleWindow;
        private UILoadWindow loadWindow;
	    /// <summary>
	    /// Seconds until callback runs. Any value at or below zero means idle, so -1 keeps Update
	    /// from firing at startup.
	    /// </summary>
	    private float timeout = -1;

	    public void InitServices()
        {
            Cursor.visible = true;
            new InputService();

            // The language falls back to "en" when the ini has no lang key in its Settings
            // section.
            var iniFile = new IniParser.FileIniDataParser().ReadFile("Profile/settings.ini");
            var dataAcessor = new IniDataAcessor(iniFile);
            TranslationsDataBase.SelectLanguage(dataAcessor.GetString("Settings", "lang", "en"));

            // An existing manager is kept across menu reloads; creating a new one registers itself
            // as the static instance.
            if (UserProfileManager.instance == null)
                new UserProfileManager();

            optionsWindowController = GameObject.Find("ui-options-menu").AddComponent<UIOptionsWindow>();
            optionsWindowController.SetActive(false);
            // Retranslation must follow SelectLanguage so the options texts use the chosen
            // language.
            optionsWindowController.GetControl<UIOptionsTab>().Retranslate();
            OptionsManager.LoadOptions();


            mainMenuWindow = GameObject.Find("ui-main-menu").AddComponent<UIMainMenuWindow>();
            dialogueWindow = GameObject.Find("ui-message").AddComponent<UIDialogueWindow>();
            loadWindow = GameObject.Find("ui-load-menu").AddComponent<UILoadWindow>();
            titleWindow = GameObject.Find("ui-titles").AddComponent<UIMenuTitles>();
            var purchaseButton = GameObject.Find("ui-purchase-game").AddComponent<UIPurchaseButton>();
            
            dialogueWindow.SetActive(false);
            loadWindow.SetActive(false);
            titleWindow.SetActive(false);

            // The audio host is created once, tagged Global and kept across scene loads.
            if (AudioHelper.global == null){
                var go = new GameObject("globalaudio");
                GameObject.DontDestroyOnLoad(go);
                go.tag = "Global";
                AudioHelper.global = go;
            }

            AudioHelper.SetSwitch("Music", "menu");
            AudioHelper.PostEvent("Play_Music");
        }

		public void Awake(){
            InitServices();

            // A missing "test" profile means a first run. NewGame is hidden and the profile is
            // created, so Play later starts a fresh game because no world "0" exists yet.
            if (UserProfileManager.GetInstance().GetProfile("test") == null){
                mainMenuWindow.GetControl<UIMainMenuController>().Hide("NewGame");
                UserProfileManager.instance.CreateProfile("test");
            }
            mainMenuWindow.GetControl<UIMainMenuController>().Select("Play");

            // The version label keeps its scene text when the file is absent.
            if (File.Exists(PathUtils.GetPath("data/version.txt"))){
				string ver = File.ReadAllText(PathUtils.GetPath("data/version.txt"));

				GameObject.Find("Version").GetComponent<Text>().text = ver;
			}

			if(!String.IsNullOrEmpty(GameFacadeSingleton.PreloadPOI)){
				Debug.Log("PRELOAD POI : "+GameFacadeSingleton.PreloadPOI);

				// Backslashes become slashes and the rooms prefix is stripped, because
				// OnTestSceneChooseRoom adds that prefix again. For example,
				// data\config\rooms\a\b.xml becomes a/b.xml.
				OnTestSceneChooseRoom(GameFacadeSingleton.PreloadPOI.Replace("\\","/").Replace("data/config/rooms/",""));
			}

			// The clicked button id arrives as the first event argument.
			GlobalEvents.AttachToEvent("MAIN_MENU_BUTTON_CLICKED", (s, objects) => {
				string id = objects[0] as string;
				ProcessClick(id);
			});

		    foreach (var slotData in UserProfileManager.GetInstance().GetCurrentProfile().GetSaveSlots()){
		        Debug.Log("Slot: "+slotData.slotIndex+"--"+slotData.date+ " - " + slotData.worldName + " - " + slotData.questName);
		    }
		}

	    public void ProcessClick(String name)
	    {
	        if (name == "Close")
	        {
	            Debug.Log("Quitting...");
	            Assets.Scripts.DalvetraHelper.DalvetraPurchaseHelper.Instance.Dispose();
	            Application.Quit();
	        }

	        if (name == "Play" || name == "NewGame")
	        {
	            // Play resumes only when the profile holds world "0", which the intro flow
	            // registers. Otherwise Play starts a new game without asking.
	            if (name == "Play" && UserProfileManager.GetInstance().GetCurrentProfile().GetWorldManager().IsContainsUUID("0"))
	            {
	                var profile = UserProfileManager.GetInstance().GetCurrentProfile();
	                UserProfile.sSlotData[] saves = profile.GetSaveSlots();

	                // With exactly one save slot, the game loads the profile's latestWorldGUID
	                // directly. Zero slots or several slots open the load window instead.
	                if (saves.Length == 1)
	                {
	                    callback = () =>
	                    {
                            Preloader.instance.SetLevelLoadedCallback(() =>
                            {
                                var worldId = profile.latestWorldGUID;
                                GameObject gameObject = new GameObject("GameController");
                                var controller = gameObject.AddComponent<GameController>();
                                var worldManager = profile.GetWorldManager();
                                var loadInfo = worldManager.GetByUUID(worldId);
                                controller.LoadWorld(profile, loadInfo);
                            });
                            AudioHelper.SetSwitch("Music", "loading");
                            Preloader.instance.LoadScene("game");
	                    };
	                    // The menu hides at once, and the scene load happens in Update after 0.1
	                    // s.
	                    timeout = 0.1f;
	                    mainMenuWindow.SetActive(false);
	                }
	                else
	                {
	                    loadWindow.SetActive(true);
	                    loadWindow.Setup(saves);
	                }
	            }
	            else
	            {
	                if (name == "NewGame")
	                {
	                    // Confirming starts a new game; declining moves the menu selection back to
	                    // NewGame.
	                    dialogueWindow.Show(T._("_NEW_GAME_WARNING"), () => StartNewGame(), () => SelectNewGame());
	                }
	                else
	                {
	                    StartNewGame();
	                }
	            }
	        }

	        if (name == "Options")
	        {
	            optionsWindowController.SetActive(true);
	        }

	        if (name == "Credits")
	        {
	            titleWindow.SetActive(true);
	        }
	    }

	    public void SelectNewGame(){
            mainMenuWindow.GetControl<UIMainMenuController>().Select("NewGame");
	    }

		/// <summary>
		/// Deletes the whole save directory, creates the "test" profile again and then loads the
		/// Intro scene. IntroSceneController later registers world "0".
		/// </summary>
		public void StartNewGame(){
            UserProfileManager.GetInstance().Clear();
            UserProfileManager.GetInstance().CreateProfile("test");

            callback = () => {
                Preloader.instance.SetLevelLoadedCallback(() => {});
                Preloader.instance.LoadScene("Intro");
            };
            timeout = 0.1f;
            mainMenuWindow.SetActive(false);
        }

		/// <summary>
		/// Resets the profiles, writes a temporary world file containing only the chosen room, then
		/// queues a load of that file.
		/// </summary>
		public void OnTestSceneChooseRoom(string room){
            UserProfileManager.GetInstance().Clear();
            UserProfileManager.GetInstance().CreateProfile("test");
            using (var writer = new StreamWriter(PathUtils.GetPath("data/config/worlds/tmp.xml")))
            {
                writer.WriteLine(string.Format(@"
                    <world name=""SimpleWorld"">
                      <generateBase>false</generateBase>
                      <minHeight>40</minHeight>
                      <quadSize>20</quadSize>
                      <worldSize>25</worldSize>
                      <voronoiResolution>25</voronoiResolution>
                      <rooms>
                        <room>{0}</room>
                      </rooms>
                    </world>
                ", ("data/config/rooms/" + room) ) );

                writer.Close();
                OnSelectRoomButtonClick();
            }
        }

		/// <summary>
		/// Each call registers tmp.xml under a new random GUID, so the world list grows by one
		/// entry per load.
		/// </summary>
		public void OnSelectRoomButtonClick(){
			callback = () =>{
                Assets.Scripts.IngameMenu.Preloader.instance.SetLevelLoadedCallback(() => {
                    GameObject gameObject = new GameObject("GameController");
                    var controller = gameObject.AddComponent<GameController>();

                    var profile = UserProfileManager.instance.GetCurrentProfile();
                    var newWorld = profile.GetWorldManager().RegisterWorld("data/config/worlds/tmp.xml", Guid.NewGuid().ToString());
                    controller.LoadWorld(profile, newWorld);
                });
                AudioHelper.SetSwitch("Music", "loading");
                Assets.Scripts.IngameMenu.Preloader.instance.LoadScene("game");
			}; timeout = 0.1f;
        }

        /// <summary>
        /// Returns the files in path that match the pattern ex, then the matches from each
        /// subfolder, depth-first.
        /// </summary>
        string[] GetAllFilesRec(string path, string ex){
            List<string> allFiles = new List<string>(System.IO.Directory.GetFiles(path, ex));

            var dirs = System.IO.Directory.GetDirectories(path);
            for (int i=0; i<dirs.Length; i++)
                allFiles.AddRange(GetAllFilesRec(dirs[i], ex));
            return allFiles.ToArray();
        }

        /// <summary>
        /// Loads test.xml as a new world under a fresh GUID; the load handler below has the same
        /// body.
        /// </summary>
        public void OnStartNetworkGameButtonClick()
        {
            callback = () => {
                Assets.Scripts.IngameMenu.Preloader.instance.SetLevelLoadedCallback(() => {
                    GameObject gameObject = new GameObject("GameController");
                    var controller = gameObject.AddComponent<GameController>();

                    var profile = UserProfileManager.instance.GetCurrentProfile();
                    var newWorld = profile.GetWorldManager().RegisterWorld("data/config/worlds/test.xml", Guid.NewGuid().ToString());
                    controller.LoadWorld(profile, newWorld);
                });
                AudioHelper.SetSwitch("Music", "loading");
                Assets.Scripts.IngameMenu.Preloader.instance.LoadScene("game");
            }; timeout = 0.1f;
        }

	    public void OnLoadNetworkGameButtonClick()
	    {
	        callback = () =>
	        {
	            Assets.Scripts.IngameMenu.Preloader.instance.SetLevelLoadedCallback(() =>
	            {
	                GameObject gameObject = new GameObject("GameController");
	                var controller = gameObject.AddComponent<GameController>();

	                var profile = UserProfileManager.instance.GetCurrentProfile();
	                var newWorld = profile.GetWorldManager().RegisterWorld("data/config/worlds/test.xml", Guid.NewGuid().ToString());
	                controller.LoadWorld(profile, newWorld);
	            });
                AudioHelper.SetSwitch("Music", "loading");
                Assets.Scripts.IngameMenu.Preloader.instance.LoadScene("game");
	        }; timeout = 0.1f;
	    }

	    /// <summary>
	    /// The callback fires only once per action. The countdown runs only while timeout is
	    /// positive, so after it crosses zero it stays idle until another action sets it. For
	    /// example, 0.1 with 0.02 s frames fires after about five frames.
	    /// </summary>
	    public void Update()
	    {
	        if (timeout > 0)
	        {
	            timeout -= Time.deltaTime;
	            if (timeout <= 0)
	            {
	                if (callback != null)
	                    callback();
	            }
	        }
	    }

        /// <summary>
        /// Loads the network menu immediately. The timeout set here lets Update run whatever
        /// callback is already stored, and a null callback is skipped.
        /// </summary>
        public void OnStartNetworkSettingButtonClick()
        {
            Assets.Scripts.IngameMenu.Preloader.instance.LoadScene("networkmenu");
            timeout = 0.1f;
        }
    }
}
