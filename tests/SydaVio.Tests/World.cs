using System;
using System.IO;
using SydaVio.Core;
using SydaVio.Host;
using UnityEngine;

namespace SydaVio.Tests
{
    // The game started as a player starts it: the host builds the main menu, "Play" on a first start begins a new
    // game, and frames run until the world is loaded. Saves go to a fresh folder.
    public static class World
    {
        public const string Play = "Canvas/ui-main-menu/container/button-container-1/Play";
        static bool started;

        public static void EnsureLoaded()
        {
            if (started && GameController.isLoaded && GameController.instance != null) return;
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
            RunUntil(() => GameController.isLoaded, 2000);
            RunUntil(() => !GameController.isPaused, 1000);
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
            return done();
        }
    }
}
