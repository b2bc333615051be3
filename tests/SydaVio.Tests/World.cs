using System;
using System.IO;
using System.Reflection;
using Assets.Scripts.IngameMenu;
using SydaVio.Core;
using SydaVio.Host;
using SydaVio.Main.Helpers;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.WorldGenerator;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The game started as a player starts it: the host builds the main menu, a new game is begun there (on a first start
    // "Play" begins it; later "New game" and "Yes"), and frames run until the world is loaded and the load animation's
    // pause is over. Each test gets its own new game; saves go to a fresh folder.
    // The valley's layout is left to chance (the rooms' places and turns, the scatter): each new game's world is the
    // same one, as a seed makes it. When the world's facade is made (its rooms come a task later), Unity's Random and
    // RandomHelper's System.Random are seeded, and the rooms keep their listed sides (the world option
    // lockRoomPositions; else a Guid shuffle, which no seed reaches, picks them).
    public static class World
    {
        public const int Seed = 3;
        public const string Play = "Canvas/ui-main-menu/container/button-container-1/Play";
        const string NewGameButton = "Canvas/ui-main-menu/container/button-container-2/NewGame";
        const string Yes = "Canvas/ui-message/container/content-buttons/button-container-1/Yes";
        public const string Slots = "UI/Canvas/inventory-window/inventory-contents/right/mech-info/inventory-grid/inventory/slot";
        static bool started;

        // The checkout's root (the game's working directory: data/, Profile/).
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SydaVio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            return root;
        }

        public static void NewGame()
        {
            // The old facade is kept so the wait below ends only on the new game's facade, not on
            // the one still loaded.
            WorldFacade previous = GameController.instance != null ? GameController.instance.worldFacade : null;
            if (!started)
            {
                // data/ and Profile/ are found relative to the working directory.
                Directory.SetCurrentDirectory(Root);
                string saves = Path.Combine(Path.GetTempPath(), "sydavio-saves-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(saves);
                // Saves follow XDG_DATA_HOME, so this process writes into the fresh temp folder.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saves);
                Engine.Reset();
                Program.Start("mainmenu");
                started = true;
                Program.Run(5);
                Program.Click(Play);
            }
            else
            {
                if (GameController.instance != null)
                {
                    // Back to the main menu as the pause menu's exit does it.
                    GameController.instance.FullUnload();
                    // An empty callback replaces any earlier load callback before the main menu
                    // loads.
                    Preloader.instance.SetLevelLoadedCallback(() => { });
                    Preloader.instance.LoadScene("mainmenu");
                    Program.Run(5);
                }
                Program.Click(NewGameButton);
                Program.Click(Yes);
            }
            // Seeding must happen after the facade exists and before its rooms are made a task
            // later. Earlier, the values would be consumed or reset; later, the layout is already
            // chosen.
            RunUntil(() => GameController.instance != null && GameController.instance.worldFacade != null && GameController.instance.worldFacade != previous, 2000);
            UnityEngine.Random.InitState(Seed);
            // RandomHelper's private static field "rand" is replaced through reflection.
            typeof(RandomHelper).GetField("rand", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Random(Seed));
            GameController.instance.worldFacade.worldConfig.lockRoomPositions = true;
            RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000);
            RunUntil(() => !GameController.isPaused, 1000);
        }

        // The hero walked up to a thing (facing it, 1.8 m before it).
        public static void WalkUpTo(Transform hero, Transform thing)
        {
            Vector3 to = thing.position - hero.position;
            to.y = 0f;
            // The hero is placed, not walked, 1.8 m before the thing along the flat line between
            // them.
            hero.position = thing.position - to.normalized * 1.8f;
            hero.rotation = Quaternion.LookRotation(to);
            Program.Run(10);
        }

        // The inventory window's slot that holds the item (its place in the bag's grid).
        public static string SlotOf(string item)
        {
            // Slots are numbered from 1: item index 0 gives "slot1". An absent item gives index
            // -1, hence "slot0".
            return Slots + (Array.FindIndex(GameController.Service<InventoryService>().grids["inventory"].GetItems(), it => it != null && it.Name == item && it.Count > 0) + 1);
        }

        // The item's menu (a right click on its slot; Tab opens the bag first if it is closed) and a click on its entry.
        public static void FromMenu(string item, string entry)
        {
            if (GameObject.Find("UI/Canvas/inventory-window") == null) Program.Execute("press Tab");
            RightClick(SlotOf(item));
            MenuEntry(entry);
        }

        // A click on the open item menu's entry of that text.
        public static void MenuEntry(string entry)
        {
            // Texts lines read "path: text". The entry is matched on its text, then the path
            // before the colon is clicked.
            string line = Array.Find(Program.Texts().Split('\n'), l => l.StartsWith("UI/Canvas/inventory-window/menu-window/contents/") && l.EndsWith(": " + entry));
            Assert.True(line != null, "no " + entry + " in\n" + Program.Texts());
            Program.Click(line.Substring(0, line.IndexOf(':')));
        }

        public static void RightClick(string path)
        {
            var rt = (RectTransform)GameObject.Find(path).transform;
            // rect.x is the offset from the pivot, so x + width/2 is the local centre. With a
            // centred pivot and width 100, -50 + 50 = 0.
            Input.mousePosition = rt.TransformPoint(new Vector3(rt.rect.x + rt.rect.width / 2f, rt.rect.y + rt.rect.height / 2f, 0f));
            Program.Execute("button 1 down");
            Program.Execute("button 1 up");
        }

        // A click on an object without a unique path (a pooled list row): the pointer moves to its middle, the button goes down.
        public static void ClickOn(GameObject go)
        {
            var rt = (RectTransform)go.transform;
            Vector3 p = rt.TransformPoint(new Vector3(rt.rect.x + rt.rect.width / 2f, rt.rect.y + rt.rect.height / 2f, 0f));
            Program.Execute("mouse " + p.x + " " + p.y);
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
        }

        // Saved (pause menu, Exit to menu) and continued with Play, as a player does.
        public static void SaveAndContinue()
        {
            Program.Execute("press Escape");
            Program.Click("UI/Canvas/ui-pause-menu/Container/Buttons/Button3");
            Program.Click(Yes);
            Program.Run(5);
            Program.Click(Play);
            Assert.True(RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000));
            Assert.True(RunUntil(() => !GameController.isPaused, 600));
        }

        // E until it has done its work, as a player presses it again when a blow cut his interaction (PlayerActionInteract):
        // each time once no interaction runs.
        public static void PressEUntil(Func<bool> done)
        {
            var pc = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<SydaVio.Components.ControlSystem.PlayerController>();
            // At most five presses.
            for (int i = 0; i < 5 && !done(); i++)
            {
                // A press is sent only once no "interact" action is running.
                RunUntil(() => !pc.actionMachine.IsActionExists("interact"), 300);
                Program.Execute("press E");
                RunUntil(done, 60);
            }
            Assert.True(done(), "E did not do its work");
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            // done is checked before each step, so an already met condition runs no frame.
            for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
            return done();
        }
    }
}
