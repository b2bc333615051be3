using System.Linq;
using Apex.WorldGeometry;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Constructions;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    // The objects that rooms place: the powered portal, the storage keeper, the plain constructions and blockers.
    public class RoomObjectTests
    {
        /// <summary>
        /// Scene paths of the dialogue panel and of the chest grid's slots.
        /// </summary>
        const string Dialogue = "UI/Canvas/ui-dialogues/";
        const string Chest = "UI/Canvas/inventory-window/chest-window/chest/";

        static Transform Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter().transform; } }

        /// <summary>
        /// Single throws unless exactly one placed entity has the name.
        /// </summary>
        static GameEntity Placed(string name) { return Object.FindObjectsOfType<GameEntity>().Single(e => e.name == name); }

        static string Say(string path) { return GameObject.Find(Dialogue + path).GetComponent<Text>().text; }

        // The start room's portal stands red (its power within 45 m is off) and E does nothing there; E at the power lever
        // runs its script (gds/scripts/portal/switch.gds: PortalPowerSmartSwitchAction on the power, GUID portal_power), the
        // portal turns blue, and E takes the hero to the object its link_guid names: the landing mark in the camp room.
        [Fact]
        public void ThePowerLeverTurnsThePortalOnAndItTakesTheHeroToItsLanding()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            var portal = Object.FindObjectsOfType<PortalEntity>().Single();
            World.WalkUpTo(Hero, portal.transform);
            Program.Execute("press E");
            // 120 frames for any effect of E; none is expected while the portal is unpowered.
            Program.Run(120);
            Assert.True(portal.transform.Find("red").gameObject.activeSelf);
            Assert.False(portal.transform.Find("blue").gameObject.activeSelf);
            // The hero is still by the portal: it did not take him anywhere.
            Assert.True(Vector3.Distance(Hero.position, portal.transform.position) < 2.5f);

            World.WalkUpTo(Hero, Placed("PortalSwitch").transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => portal.transform.Find("blue").gameObject.activeSelf, 120));
            Assert.False(portal.transform.Find("red").gameObject.activeSelf);
            Assert.True(Placed("PortalPowerSmartEntity").transform.Find("blue").gameObject.activeSelf);

            World.WalkUpTo(Hero, portal.transform);
            Program.Execute("press E");
            // The landing is found by its GUID in the stream controller, so this test holds
            // wherever the room places it.
            Vector3 landing = GameController.instance.streamController.GetStorageByGUID("portal_landing").GetPosition();
            // Within 6 m of the landing counts as arrived.
            Assert.True(World.RunUntil(() => Vector3.Distance(Hero.position, landing) < 6f, 300));
            // The camp room has streamed in around the hero.
            Assert.True(World.RunUntil(() => Object.FindObjectsOfType<GameEntity>().Any(e => e.name == "Camp" && Vector3.Distance(e.transform.position, Hero.position) < 12f), 120));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The storage keeper of the start room (GUID base_indiana_guid): "Show me the stores." fills his stock from
        // trade/storage_keeper.xml (ShowStorageMenu; IsStorageKeeperAvailable offers it) and opens it in the chest window,
        // (locked: nothing goes in) where a click takes an item for nothing; emptied, he has nothing till his _reload key
        // is cleared (StoreKeeperComponent, every storageUpdate days).
        [Fact]
        public void TheStorageKeeperOpensHisStockAndIsEmptyOnceItIsTaken()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            var items = GameController.Service<InventoryService>();
            World.WalkUpTo(Hero, Placed("StorageKeeper").transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameController.Service<DialoguesService>().enabled, 60));
            Assert.Equal("I keep the village's stores. Take what you need; new goods come every few days.", Say("talks/Text"));
            Assert.Equal("Show me the stores.", Say("answers/answer1/text"));
            Program.Click(Dialogue + "answers/answer1");
            // Five frames after the answer the dialogue has closed.
            Program.Run(5);
            Assert.False(GameController.Service<DialoguesService>().enabled);
            var chest = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>();
            // The chest is locked, so nothing can be put into the keeper's stock.
            Assert.True(chest.isLocked);
            InventoryGrid stock = chest.GetGrid();
            // The chest shows the keeper's own grid, found by his GUID, so taking from it empties
            // his stock.
            Assert.Same(GameController.Service<GridServiceManager>().GetGrid("base_indiana_guid"), stock);
            Item[] goods = stock.GetItems().Where(it => it != null && it.Count > 0).ToArray();
            // The stock holds 3 to 5 stacks, each from the listed goods.
            Assert.InRange(goods.Length, 3, 5);
            Assert.All(goods, it => Assert.Contains(it.Name, new[] { "medkit", "elixir_regeneration", "grenade", "wood", "stone", "iron_ore" }));

            // Grid cell i is the UI object "slot" + (i + 1), so cell 0 is slot1. Empty cells are
            // skipped.
            for (int i = 0; i < stock.Count; i++)
            {
                Item it = stock.GetItem(i);
                if (it == null || it.Count == 0) continue;
                int had = items.GetItemCount(it.Name), count = it.Count;
                Program.Click(Chest + "slot" + (i + 1));
                // One click takes the whole stack.
                Assert.Equal(had + count, items.GetItemCount(it.Name));
            }
            Assert.DoesNotContain(stock.GetItems(), it => it != null && it.Count > 0);
            Program.Execute("press Escape");
            World.PressEUntil(() => GameController.Service<DialoguesService>().enabled);
            // The same answer now gives the empty-stores line.
            Program.Click(Dialogue + "answers/answer1");
            Assert.Equal("The stores are empty. Come back in a few days.", Say("talks/Text"));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The start room's blockers and plain constructions: the invisible box (BoxColliderEntity, 1 x 8 m by the room's scale
        // data) and pillar (CapsuleColliderEntity), the well (SimpleConstructionEntity) and the ruined wall
        // (SimpleTransparentEntity) lock the path grid's cells under them, which enemies path round; the box stops the hero.
        [Fact]
        public void TheRoomsBlockersLockTheirGroundAndTheBoxStopsTheHero()
        {
            World.NewGame();
            foreach (string name in new[] { "BoxColliderEntity", "CapsuleColliderEntity", "Well", "RuinWall" })
            {
                Vector3 p = Placed(name).transform.position;
                // The name goes in as the failure message, to tell which object failed.
                Assert.True(GridManager.instance.GetGrid(p).GetCell(p).isPermanentlyBlocked, name);
            }
            Transform box = Placed("BoxColliderEntity").transform;
            // The camera's forward on the ground, which is the direction W moves.
            Vector3 ahead = Vector3.forward.RotateAroundY(CameraEntity.current.angle);
            // The hero is set 6 m short of the box along that line, so W drives him straight at
            // it.
            Hero.position = box.position - ahead * 6f;
            // Five frames to settle after the jump in position.
            Program.Run(5);
            Program.Execute("key W down");
            Program.Run(90);
            Program.Execute("key W up");
            // After 90 frames of W the hero is still more than 0.4 m short of the box's centre.
            Assert.True(Vector3.Dot(Hero.position - box.position, ahead) < -0.4f, "the hero got to " + Hero.position);
        }

        // The ruined wall turns see-through (TransparentForwardService, 0.2) while it stands between the camera and the hero,
        // and solid again when he comes out; the giant and the void sentinel, in view some 75 m off, are not framed.
        [Fact]
        public void TheRuinWallTurnsSeeThroughWhileTheHeroIsBehindIt()
        {
            World.NewGame();
            Renderer wall = Placed("RuinWall").GetComponent<Renderer>();
            Vector3 ahead = Vector3.forward.RotateAroundY(CameraEntity.current.angle);
            // 2.5 m past the wall along the camera's forward, so the wall stands between the
            // camera and the hero.
            Vector3 behind = wall.transform.position + ahead * 2.5f;
            BaseAndTravelTests.WalkTo(behind, 0.5f);
            // Alpha 0.2, compared to two decimals.
            Assert.Equal(0.2f, wall.material.GetColor("_Color").a, 2);
            // (ahead.z, 0, -ahead.x) is ahead turned a quarter; ahead (0, 0, 1) gives (1, 0, 0).
            // Eight metres sideways takes the hero out from behind the wall.
            BaseAndTravelTests.WalkTo(behind + new Vector3(ahead.z, 0f, -ahead.x) * 8f, 0.5f);
            // Solid again shows as the wall's shader being Standard.
            Assert.Equal("Standard", wall.material.shader.name);
        }
    }
}
