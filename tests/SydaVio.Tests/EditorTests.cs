using System;
using System.IO;
using System.Linq;
using Assets.Scripts.IngameMenu;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Main.Helpers;
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The game as the Unity editor plays it (the host's --editor start): the config self-test, the debug console and
    // its debug keys; the main menu's network-game and room-test handlers; the reflection shield.
    public class EditorTests : IDisposable
    {
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        // A new game from the main menu in the editor mode, with the room file of the editor's room tool if one is given.
        static void EditorGame(string room = null)
        {
            Program.Editor(room);
            World.NewGame();
        }

        public void Dispose()
        {
            if (MegaConsole.IsVisible()) Program.Execute("press BackQuote");
            Application.isEditor = false;
            GameFacadeSingleton.PreloadPOI = null;
        }

        [Fact]
        public void EditorModeRunsTheConfigSelfTestWhichRewritesItsReport()
        {
            string report = Path.Combine(World.Root, "data/config_errors.log");
            File.WriteAllText(report, "stale");
            EditorGame();

            Assert.True(File.Exists(report), "no report " + report);
            Assert.StartsWith("Configuration files contains errors:", File.ReadAllText(report));
            Assert.True(MegaConsole.enabled);
            Assert.False(ConfigDatabase.instance.GetSection("globalSettings", "global").GetBool("consoleEnabled", true));
        }

        [Fact]
        public void ConsoleAddsAndSpawnsTypedNamesAndShowsThePlayerState()
        {
            EditorGame();
            Program.Execute("press BackQuote");
            Assert.True(MegaConsole.IsVisible());

            int crystals = Inventory.GetItemCount("power_crystal");
            Program.Execute("gui Inventory Control");
            Program.Execute("type power_crystal");
            Program.Execute("gui Add");
            Assert.Equal(crystals + 1, Inventory.GetItemCount("power_crystal"));

            Program.Execute("gui Create object");
            Program.Execute("type Spider");
            Program.Execute("gui enemies");
            Assert.Contains("gui: [SpiderEntity]", Program.Texts());
            Program.Execute("gui SpiderEntity");
            Vector3 point = GameController.instance.playerEntity.transform.position + new Vector3(3f, 0f, 3f);
            Vector3 screen = Camera.main.WorldToScreenPoint(point);
            Program.Execute("mouse " + screen.x + " " + screen.y);
            int spiders = UnityEngine.Object.FindObjectsOfType<GameEntity>().Count(e => e.name == "SpiderEntity");
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            Assert.Equal(spiders + 1, UnityEngine.Object.FindObjectsOfType<GameEntity>().Count(e => e.name == "SpiderEntity"));

            Program.Execute("gui Player state");
            Assert.Contains("Character: Hero", Program.Texts());
        }
    
        // K opens the Stone, Iron and Crystal mechs' base task sets (charactertasks.xml), whose counters the console's
        // achievements page then lists; F8 gives five power crystals (items.ini).
        [Fact]
        public void DebugKeysOpenTheMechTaskSetsAndGivePowerCrystals()
        {
            EditorGame();
            var tasks = GameController.Service<CharacterTaskService>();
            int exceptions = Engine.exceptionCount;
            Program.Execute("press K");
            Assert.Equal(exceptions, Engine.exceptionCount);
            Assert.All(new[] { "Stone", "Iron", "Crystal" }, set => Assert.False(tasks.GetSubSetByName(set, "Base").isLocked));

            int crystals = Inventory.GetItemCount("power_crystal");
            Program.Execute("press F8");
            Assert.Equal(crystals + 5, Inventory.GetItemCount("power_crystal"));

            Program.Execute("press BackQuote");
            Program.Execute("gui Achievements");
            Assert.Contains("gui: [KILL_SPIDER:", Program.Texts());
        }

        // Back to the main menu as the pause menu's exit does it; then the given start, until the world is loaded.
        static string LoadFromMainMenu(string click)
        {
            GameController.instance.FullUnload();
            Preloader.instance.SetLevelLoadedCallback(() => { });
            Preloader.instance.LoadScene("mainmenu");
            Program.Run(5);
            if (click != null) Program.Click(click);
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000));
            return GameController.instance.worldLoadInfo.xml;
        }

        [Fact]
        public void NetworkGameButtonsAndTheEditorsRoomTestLoadTheirWorlds()
        {
            World.NewGame();
            Assert.Equal("data/config/worlds/test.xml", LoadFromMainMenu("Canvas/ui-network/NetworkGame"));
            Assert.NotNull(GameController.instance.playerEntity);
            Assert.Equal("data/config/worlds/test.xml", LoadFromMainMenu("Canvas/ui-network/LoadNetworkGame"));

            Program.Editor("data/config/rooms/start.xml");
            Assert.Equal("data/config/worlds/tmp.xml", LoadFromMainMenu(null));
            Assert.Contains("<room>data/config/rooms/start.xml</room>", File.ReadAllText(PathUtils.GetPath("data/config/worlds/tmp.xml")));
        }
    
        // The elixir of reflection (items.ini) raises its shield (damage effect reflection, ReflectionEffect) round the
        // hero by the outpost's turret; the turret's bullet that reaches it flies back as the hero's, and the hero is not hurt.
        [Fact]
        public void ReflectionShieldSendsTheTurretsBulletBack()
        {
            World.NewGame();
            GameEntity hero = GameController.instance.playerEntity.GetCurrentCharacter();
            Vector2 room = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == "outpost").GetPosition();
            hero.transform.position = new Vector3(room.x, GameController.instance.worldFacade.GetHeight(room.x, room.y), room.y);
            EnemyEntity turret = null;
            Assert.True(World.RunUntil(() => (turret = UnityEngine.Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.name == "TurretEntity" && e.isEnabled)) != null, 300));
            Vector3 place = turret.transform.position + new Vector3(6f, 0f, 0f);
            hero.transform.position = new Vector3(place.x, GameController.instance.worldFacade.GetHeight(place), place.z);
            Inventory.AddItem("elixir_reflection", 1);
            World.FromMenu("elixir_reflection", "Drink");

            HealthComponent health = hero.GetComponent<HealthComponent>();
            float start = health.Amount;
            // The turret's gun fires at the hero as its attack clip's event makes it fire.
            turret.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0, default(Vector3), hero);
            EnemyBullet bullet = UnityEngine.Object.FindObjectsOfType<EnemyBullet>().First(b => b.isStarted && b.sourceEntity == turret);
            Assert.True(World.RunUntil(() => bullet.sourceEntity == hero, 120));
            float distance = Vector3.Distance(bullet.transform.position, turret.transform.position);
            World.RunUntil(() => false, 5);
            Assert.True(!bullet.isStarted || Vector3.Distance(bullet.transform.position, turret.transform.position) < distance);
            Assert.Equal(start, health.Amount);
        }
    }
}
