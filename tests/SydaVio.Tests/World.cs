using System;
using System.IO;
using Assets.Scripts.IngameMenu;
using SydaVio.Core;
using SydaVio.Host;
using UnityEngine;

namespace SydaVio.Tests
{
    // The game started as a player starts it: the host builds the main menu, a new game is begun there (on a first start
    // "Play" begins it; later "New game" and "Yes"), and frames run until the world is loaded and the load animation's
    // pause is over. Each test gets its own new game; saves go to a fresh folder.
    public static class World
    {
        public const string Play = "Canvas/ui-main-menu/container/button-container-1/Play";
        const string NewGameButton = "Canvas/ui-main-menu/container/button-container-2/NewGame";
        const string Yes = "Canvas/ui-message/container/content-buttons/button-container-1/Yes";
        static bool started;

        public static void NewGame()
        {
            if (!started)
            {
                string root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "SydaVio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
                Directory.SetCurrentDirectory(root);
                string saves = Path.Combine(Path.GetTempPath(), "sydavio-saves-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(saves);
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
                    Preloader.instance.SetLevelLoadedCallback(() => { });
                    Preloader.instance.LoadScene("mainmenu");
                    Program.Run(5);
                }
                Program.Click(NewGameButton);
                Program.Click(Yes);
            }
            RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000);
            RunUntil(() => !GameController.isPaused, 1000);
        }

        // The hero walked up to a thing (facing it, 1.8 m before it).
        public static void WalkUpTo(Transform hero, Transform thing)
        {
            Vector3 to = thing.position - hero.position;
            to.y = 0f;
            hero.position = thing.position - to.normalized * 1.8f;
            hero.rotation = Quaternion.LookRotation(to);
            Program.Run(10);
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
            return done();
        }
    }
}
