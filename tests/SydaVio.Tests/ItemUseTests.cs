using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using SydaVio.Services.Craft;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    // Items that the player gets by play (the start inventory, a chest, a treasure) and uses from
    // their item menu (a right click on the inventory slot).
    public class ItemUseTests
    {
        const string Hero = "UI/Canvas/inventory-window/";

        static InventoryService Items { get { return GameController.Service<InventoryService>(); } }

        // E at the nearest thing of the name that holds items (a chest, the treasure), and Take all.
        static void TakeAll(string name)
        {
            EconomyTests.WalkTo(name);
            Program.Execute("press E");
            // The chest window opens inside the inventory window.
            Assert.True(World.RunUntil(() => GameObject.Find(Hero + "chest-window") != null, 120));
            Program.Click(Hero + "chest-window/content-buttons/button1");
        }

        // The map window's marks of a treasure (prefabs.ini [TreasureCross] minimapicon).
        static int TreasureMarks()
        {
            // The cross sprite is named by the prefabs table; marks are matched by sprite
            // reference.
            Sprite cross = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite(GameController.instance.database.GetTable("prefabs").GetString("TreasureCross", "minimapicon", ""));
            // Inactive images are counted too, so a hidden mark still counts.
            return GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMap>().GetComponentsInChildren<Image>(true).Count(i => i.sprite == cross);
        }

        // The treasure map of the start room's chest, read: the cross is marked at the valley's treasure place (the wild
        // room); the hero is put beside it and it loads there.
        static void ReadTheTreasureMap()
        {
            TakeAll("Chest");
            Assert.Equal(1, Items.GetItemCount("treasure_map"));
            var places = GameController.Service<WorldPlaceManager>();
            // Read before the map is read, because reading it removes the place.
            Vector2 at = places.GetWorldPlace("treasure");
            World.FromMenu("treasure_map", "Read");
            Program.Execute("press Escape");
            Assert.False(places.isPlaceExists("treasure"));
            Assert.Equal(1, TreasureMarks());
            // Put 6 units east of the treasure, at ground height, so the treasure loads nearby.
            GameController.instance.playerEntity.Teleport(new Vector3(at.x + 6f, GameController.instance.worldFacade.GetHeight(at.x + 6f, at.y), at.y));
            Assert.True(World.RunUntil(() => Object.FindObjectsOfType<GameEntity>().Any(e => e.name == "TreasureCross" && e.gameObject.activeInHierarchy), 600));
        }

        // The repair kit a new hero carries mends the wooden mech he sits in by half its health.
        [Fact]
        public void ARepairKitMendsTheMechTheHeroSitsIn()
        {
            World.NewGame();
            HealthComponent health = PlayerJobsTests.Mech().GetComponent<HealthComponent>();
            // With a maximum of 100, the mech drops to 30, and half the maximum brings it to 80;
            // the assert allows one decimal place.
            health.Decrease(health.MaxAmount * 0.7f);
            float hurt = health.Amount;

            Program.Execute("press Tab");
            World.FromMenu("repair_kit", "Repair Mech");
            Assert.Equal(hurt + health.MaxAmount / 2f, health.Amount, 1);
            Assert.Equal(0, Items.GetItemCount("repair_kit"));
        }

        // The scroll a new hero carries unlocks the repair kit's hidden recipe at the camp.
        [Fact]
        public void TheScrollUnlocksTheRepairKitsRecipeAtTheCamp()
        {
            World.NewGame();
            Assert.False(GameController.Service<CraftService>().FindRecipe("repair_kit").IsVisible());
            Program.Execute("press Tab");
            World.FromMenu("scroll_repair_kit", "Learn scroll_repair_kit");
            Program.Execute("press Escape");
            Assert.Equal(0, Items.GetItemCount("scroll_repair_kit"));

            EconomyTests.WalkTo("Camp", 3.5f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find("UI/Canvas/camp-window") != null, 300));
            Assert.NotNull(EconomyTests.Recipe("Repair kit"));
        }

        // The start room's chest holds a treasure map: read, it marks the treasure on the map; dug, the treasure holds a
        // forge's crystals and its mark is gone.
        [Fact]
        public void ATreasureMapFromTheChestMarksTheTreasure()
        {
            World.NewGame();
            ReadTheTreasureMap();
            Assert.Equal(1, TreasureMarks());
            TakeAll("TreasureCross");
            // The treasure's content: 100 crystals.
            Assert.Equal(100, Items.GetItemCount("crystal"));
            Assert.Equal(0, TreasureMarks());
        }

        // The map to the forest a new hero carries opens world 1 before the base's upgrade: the global map of the
        // repaired main building travels there, and world 3 stays closed.
        [Fact]
        public void TheMapToTheForestOpensWorldOne()
        {
            World.NewGame();
            var profile = GameController.instance.currentProfile;
            Assert.False(profile.IsWorldUnlocked(1));
            Program.Execute("press Tab");
            World.FromMenu("map_forest", "Read");
            Program.Execute("press Escape");
            Assert.True(profile.IsWorldUnlocked(1));
            Assert.False(profile.IsWorldUnlocked(3));
            Assert.Equal(0, Items.GetItemCount("map_forest"));

            var quests = GameController.Service<global::SydaVio.QuestSystem.QuestSystem>();
            // Coming to the base brings up quest 122_homemade_4; up to 3000 steps are allowed for
            // it.
            BaseAndTravelTests.WalkTo(BaseAndTravelTests.BasePlace + Vector3.right * 4f, 1f);
            Assert.True(World.RunUntil(() => quests.GetQuestByTag("122_homemade_4") != null, 3000));
            BaseAndTravelTests.BuildMainBuilding();
            Assert.True(World.RunUntil(() => quests.GetQuestByTag("122_homemade_4").GetStatus() == global::SydaVio.QuestSystem.Quests.eQuestStatus.COMPLETED, 600));
            var map = GameController.Service<UIWindowServices>().GetWindow<global::SydaVio.UI.UISystem.GlobalMap.UIGlobalMap>();
            World.PressEUntil(() => map.gameObject.activeSelf);
            var popup = GameController.Service<UIWindowServices>().GetWindowByName("ui-global-map-popup");
            Program.Click("UI/Canvas/ui-global-map/content/worlds/world3");
            // World 3 is still closed, so clicking it opens no travel popup.
            Assert.False(popup.gameObject.activeSelf);
            Program.Click("UI/Canvas/ui-global-map/content/worlds/world1");
            Program.Click("UI/Canvas/ui-global-map-popup/down/OK");
            // The instance may be null while the new world loads, so it is checked before the
            // world's id is read.
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance.worldLoadInfo.uuid == "1", 3000));
        }

        // The wooden sword that the weapon maker crafts (the supply box's wood pays for it and the mech), equipped in the
        // wooden mech, wears by the blows that hit a spider (wood.xml punchLimit); unequipped into the bag, its slot's bar
        // shows the wear, and "Repair" in its item menu gives it its full count of blows again.
        [Fact]
        public void TheMechsSwordWearsByBlowsAndIsRepairedInTheBag()
        {
            World.NewGame();
            // The supply box's wood pays for the weapon maker and the sword.
            World.FromMenu("supply_box", "Open");
            Program.Execute("press Escape");
            var maker = BaseAndTravelTests.BuildAtTheBase<SydaVio.Entities.Constructions.WeaponMakerEntity>(1);
            BaseAndTravelTests.WalkTo(maker.transform.position, 2f);
            World.PressEUntil(() => GameObject.Find("UI/Canvas/camp-window") != null);
            Program.Execute("press Alpha4");
            Program.Execute("press Escape");
            GameEntity mech = PlayerJobsTests.Mech();
            World.FromMenu("WoodMech_1_Sword", "Equip");
            Program.Execute("press Escape");
            Weapon sword = mech.GetComponent<WeaponManager>().GetCurrent();
            Assert.Equal("WoodMech_1_Sword", sword.Name);

            HealthComponent spider = EconomyTests.WalkTo("SpiderEntity", 2.5f).GetComponent<HealthComponent>();
            int hits = 0;
            // Six clicks, each followed by 60 steps; every step in which the spider's health falls
            // counts as one hit.
            for (int i = 0; i < 6; i++)
            {
                Program.Execute("button 0 down");
                Program.Execute("button 0 up");
                for (int f = 0; f < 60; f++)
                {
                    float before = spider.Amount;
                    Engine.Step();
                    if (spider.Amount < before) hits++;
                }
            }
            Assert.True(hits > 0);
            // The sword starts with 100 blows and loses one per hit: 3 hits leave 97.
            Assert.Equal(100 - hits, System.Convert.ToInt32(sword.data["punch_count"]));

            Program.Execute("press Tab");
            World.RightClick("UI/Canvas/inventory-window/inventory-contents/left/mech-panel/mech-info/left/mech/weapon1");
            World.MenuEntry("Unequip");
            Item worn = Items.grids["inventory"].GetItems().Single(it => it != null && it.Name == "WoodMech_1_Sword" && it.Count > 0);
            Assert.Equal(100 - hits, System.Convert.ToInt32(worn.data["punch_count"]));
            Image bar = GameObject.Find(World.SlotOf("WoodMech_1_Sword") + "/progress").GetComponent<Image>();
            Assert.True(bar.enabled);
            // The bar fills with the remaining share: 97 blows left give 0.97, checked to three
            // decimals.
            Assert.Equal((100 - hits) / 100f, bar.fillAmount, 3);
            World.FromMenu("WoodMech_1_Sword", "Repair");
            Assert.Equal(100, System.Convert.ToInt32(worn.data["punch_count"]));
        }
    }
}
