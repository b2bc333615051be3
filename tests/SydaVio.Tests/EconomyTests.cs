using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using SydaVio.Services.Money;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    // The trader, the storage, the camp's crafting, the forge and the mech maker, as the start room holds them: the hero
    // walks up to each by the move keys, presses E and works its window with clicks.
    public class EconomyTests
    {
        const string Hero = "UI/Canvas/inventory-window/";
        const string Maker = "UI/Canvas/mech-maker/";
        const string Camp = "UI/Canvas/camp-window/";
        const string Inventory = Hero + "inventory-contents/right/mech-info/inventory-grid/inventory/";

        // The camp window's row of a recipe, by the name it shows.
        internal static GameObject Recipe(string name)
        {
            // The row is the parent of an active Text reading "name [" whose grandparent is named
            // "Panel". The bracket and the panel keep other texts starting with the same name from
            // matching.
            return Object.FindObjectsOfType<Text>().First(t => t.isActiveAndEnabled && t.text.StartsWith(name + " [") && t.transform.parent.parent.name == "Panel").transform.parent.gameObject;
        }

        static InventoryService Items { get { return GameController.Service<InventoryService>(); } }

        // Walks the hero with W/A/S/D (relative to the camera) until he stands within reach of the named object.
        internal static GameObject WalkTo(string name, float reach = 2.5f)
        {
            Transform hero = GameController.instance.playerEntity.GetCurrentCharacter().transform;
            // Of several active entities with this name, the nearest to the hero is taken.
            GameObject target = Object.FindObjectsOfType<GameEntity>().Where(e => e.name == name && e.gameObject.activeInHierarchy)
                .OrderBy(e => Vector3.Distance(e.transform.position, hero.position)).First().gameObject;
            for (int i = 0; i < 1200; i++)
            {
                Vector3 d = target.transform.position - hero.position;
                d.y = 0f;
                if (d.magnitude < reach) break;
                Vector3 forward = Vector3.forward.RotateAroundY(CameraEntity.current.angle);
                Vector3 right = new Vector3(forward.z, 0f, -forward.x);
                float f = Vector3.Dot(d, forward), r = Vector3.Dot(d, right);
                // Unlike the other WalkTo, two keys may be held at once (W with D for a diagonal).
                // Within 0.3 on an axis its keys are released.
                Input.SetKey(KeyCode.W, f > 0.3f);
                Input.SetKey(KeyCode.S, f < -0.3f);
                Input.SetKey(KeyCode.D, r > 0.3f);
                Input.SetKey(KeyCode.A, r < -0.3f);
                Engine.Step();
            }
            foreach (KeyCode k in new[] { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D }) Input.SetKey(k, false);
            Program.Run(15);
            // This distance includes height, unlike the loop's check, and allows 0.5 beyond reach
            // for the stop.
            Assert.True(Vector3.Distance(target.transform.position, hero.position) < reach + 0.5f, "the hero did not reach " + name);
            return target;
        }


        // The window's context button with this label (UIContextButtonPanel), clicked.
        static void ClickButton(string window, string label)
        {
            Transform buttons = GameObject.Find(window + "content-buttons").transform;
            for (int i = 0; i < buttons.childCount; i++)
            {
                Transform b = buttons.GetChild(i);
                // The first active button with the label is clicked; hidden buttons are skipped.
                if (b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == label) { Program.Click(window + "content-buttons/" + b.name); return; }
            }
            Assert.Fail("no button " + label + " in " + window);
        }

        static bool HasButton(string window, string label)
        {
            Transform buttons = GameObject.Find(window + "content-buttons").transform;
            for (int i = 0; i < buttons.childCount; i++)
            {
                Transform b = buttons.GetChild(i);
                if (b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == label) return true;
            }
            return false;
        }

        static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

        static string SlotPath(string grid, InventoryGrid items, string item)
        {
            // Slot names count from 1: index 0 gives "slot1". A missing item gives index -1, hence
            // "slot0".
            return grid + "slot" + (System.Array.FindIndex(items.GetItems(), it => it != null && it.Name == item && it.Count > 0) + 1);
        }

        // The trader of the start room: his dialogue's "Let's trade." opens his goods (data/config/trade/trader.xml); a new
        // player without coins is refused the cheapest of them, sells his revolver and buys it with the coins.
        [Fact]
        public void TheTradersDialogueOpensHisGoodsAndBuyingNeedsMoney()
        {
            World.NewGame();
            var money = GameController.Service<MoneyService>();
            Assert.Equal(0, money.GetMoney());
            WalkTo("Trader");
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameController.Service<DialoguesService>().enabled, 60));
            Assert.Equal("Let's trade.", Text("UI/Canvas/ui-dialogues/answers/answer2/text"));
            Program.Click("UI/Canvas/ui-dialogues/answers/answer2");
            Program.Run(5);
            Assert.False(GameController.Service<DialoguesService>().enabled);
            Assert.NotNull(GameObject.Find(Hero + "exchange-window"));
            var exchange = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>();
            InventoryGrid goods = exchange.GetGrid();
            // The first stack whose price equals the lowest price among non-empty stacks.
            int cheapest = System.Array.FindIndex(goods.GetItems(), it => it != null && it.Count > 0
                && it.GetPrice() == goods.GetItems().Where(g => g != null && g.Count > 0).Min(g => g.GetPrice()));
            Item item = goods.GetItem(cheapest);
            int stock = item.Count, had = Items.GetItemCount(item.Name);
            string slot = Hero + "exchange-window/chest/slot" + (cheapest + 1);

            // Without coins the click buys nothing: stock, inventory and money stay the same.
            Program.Click(slot);
            Assert.Equal(stock, goods.GetItemCount(item.Name));
            Assert.Equal(had, Items.GetItemCount(item.Name));
            Assert.Equal(0, money.GetMoney());

            int traderCoins = exchange.GetTraderMoney();
            // Selling the revolver moves 30 coins from the trader to the player, and the revolver
            // joins his goods.
            Program.Click(SlotPath(Inventory, Items.grids["inventory"], "revolver"));
            Assert.Equal(0, Items.GetItemCount("revolver"));
            Assert.Equal(30, money.GetMoney());
            Assert.Equal(traderCoins - 30, exchange.GetTraderMoney());
            Assert.Equal(1, goods.GetItemCount("revolver"));

            Program.Click(slot);
            Assert.Equal(had + 1, Items.GetItemCount(item.Name));
            Assert.Equal(stock - 1, goods.GetItemCount(item.Name));
            // Buying moves the price from the player back to the trader.
            Assert.Equal(30 - item.GetPrice(), money.GetMoney());
            Assert.Equal(traderCoins - 30 + item.GetPrice(), exchange.GetTraderMoney());
        }

        // The mech maker of the start room: E opens its window, and the wood and stone of the wooden mech's parts
        // (details_craft.ini; the trader sells both) build it with a click; E takes it from the maker. Left with G and
        // broken, it is repaired in the repair tab for half its parts and taken apart in the dismantle tab for as much.
        [Fact]
        public void TheMechMakerBuildsRepairsAndDismantlesAMech()
        {
            World.NewGame();
            var players = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            Items.AddItem("wood", 20);
            Items.AddItem("stone", 8);
            WalkTo("MechMakerEntity", 3.5f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find("UI/Canvas/mech-maker") != null, 120));
            Program.Run(5);
            // Here 25 wood is held and 20 needed. After the build 25 − 20 = 5 wood is left, and
            // all 8 stone are used.
            Assert.Equal("25/20 Wood", Text(Maker + "maker-contents/left/info-panel/left/ing1/Text"));
            ClickButton(Maker, "Mech workshop");
            Program.Run(5);
            Assert.Null(GameObject.Find("UI/Canvas/mech-maker"));
            Assert.Equal(5, Items.GetItemCount("wood"));
            Assert.Equal(0, Items.GetItemCount("stone"));

            // The first build plays a cutscene. E works only once input is back on "Default
            // Layer".
            Assert.True(World.RunUntil(() => GameController.instance.inputService.currentLayer == "Default Layer", 600)); // the first build's cutscene
            World.PressEUntil(() => GameObject.Find("UI/Canvas/ui-mech-window") != null);
            CharacterEntity mech = players.GetSlot(-1);
            Assert.Equal("WoodMech_1", mech.name);
            Assert.Equal("Wood", mech.GetMechType());
            ClickButton("UI/Canvas/ui-mech-window/", "Close");

            // G leaves the mech; slot 0 becomes current again.
            Program.Execute("press G");
            Assert.True(World.RunUntil(() => players.GetCurrentSlotId() == 0, 300));
            mech.GetComponent<HealthComponent>().SetNewAmount(0);
            Assert.True(World.RunUntil(() => mech.isDeath, 300));
            Items.AddItem("wood", 20);
            Items.AddItem("stone", 8);
            WalkTo("MechMakerEntity", 3.5f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find(Maker + "repair-contents") != null, 120));
            Program.Click(Maker + "repair-contents/left/mech-selector/control");
            ClickButton(Maker, "Repair");
            Assert.False(mech.isDeath);
            // The repair takes half the parts: wood 25 → 15 and stone 8 → 4.
            Assert.Equal(15, Items.GetItemCount("wood"));
            Assert.Equal(4, Items.GetItemCount("stone"));

            Program.Click(Maker + "header/tab-container/destruct");
            Program.Click(Maker + "destruct-contents/left/mech-selector/control");
            ClickButton(Maker, "Take apart");
            Assert.Empty(players.GetActiveMechSlots());
            // Taking apart returns as much: wood 15 + 10 = 25 and stone 4 + 4 = 8.
            Assert.Equal(25, Items.GetItemCount("wood"));
            Assert.Equal(8, Items.GetItemCount("stone"));
        }

        // The start room's camp: E opens its crafting list; a new player crafts a grenade and the wooden mech from the wood
        // he carries, and the medkit (wood and a spider fang) is refused him.
        [Fact]
        public void AtTheCampANewPlayerCraftsTwoThingsAndIsRefusedAMedkit()
        {
            World.NewGame();
            WalkTo("Camp", 3.5f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find("UI/Canvas/camp-window") != null, 300));
            var players = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            int wood = Items.GetItemCount("wood"), grenades = Items.GetItemCount("grenade"), medkits = Items.GetItemCount("medkit");

            World.ClickOn(Recipe("Grenade"));
            ClickButton(Camp, "Craft");
            Assert.Equal(grenades + 1, Items.GetItemCount("grenade"));
            // The grenade costs 2 wood. The wooden mech then uses all the rest.
            Assert.Equal(wood - 2, Items.GetItemCount("wood"));

            World.ClickOn(Recipe("Wooden mech"));
            ClickButton(Camp, "Craft");
            Assert.Equal(0, Items.GetItemCount("wood"));
            Assert.Equal("WoodMech_1", players.GetSlot(1).name);

            World.ClickOn(Recipe("Medkit"));
            // The medkit's Craft button is missing, and key 4 crafts nothing either.
            Assert.False(HasButton(Camp, "Craft"));
            Program.Execute("press Alpha4");
            Assert.Equal(medkits, Items.GetItemCount("medkit"));
        }

        // The start room's storage: an elixir is moved in by clicks (inventory slot, then storage slot), the world is saved
        // and continued from the main menu, and the elixir is taken back by a click on its slot.
        [Fact]
        public void AnItemPutInTheStorageIsTakenBackAfterASave()
        {
            World.NewGame();
            WalkTo("Storage");
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find(Hero + "chest-window") != null, 120));
            int elixirs = Items.GetItemCount("elixir_regeneration");
            Program.Click(SlotPath(Inventory, Items.grids["inventory"], "elixir_regeneration"));
            // Moving an item takes two clicks: the inventory slot picks it up, the storage slot
            // puts it down.
            Program.Click(Hero + "chest-window/chest/slot1");
            Assert.Equal(elixirs - 1, Items.GetItemCount("elixir_regeneration"));
            Program.Execute("press Escape");

            // The count must survive saving and continuing from the main menu.
            World.SaveAndContinue();
            Assert.Equal(elixirs - 1, Items.GetItemCount("elixir_regeneration"));

            WalkTo("Storage");
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find(Hero + "chest-window") != null, 120));
            Program.Click(Hero + "chest-window/chest/slot1");
            Assert.Equal(elixirs, Items.GetItemCount("elixir_regeneration"));
        }

        // The smith of the start room: "I have no crystals." gives a hundred, "Forge my weapon." opens the forge
        // (ShowForgeMenu); the knife moved in by clicks is forged for the crystals to one of its rarities (items.ini:
        // _Uncommon, _Excellent, _Mythical, _Magnificent), and with the next hundred to another, a further one.
        [Fact]
        public void TheSmithForgesTheKnifeUpForCrystals()
        {
            World.NewGame();
            const string Answers = "UI/Canvas/ui-dialogues/answers/";
            string[] forged = { "_Uncommon", "_Excellent", "_Mythical", "_Magnificent" };
            string knife = "hero_knife";
            WalkTo("Smith");
            // Each round gets 100 crystals and spends them all on one upgrade, so the knife rises
            // two rarities in all.
            for (int round = 0; round < 2; round++)
            {
                Program.Execute("press E");
                Assert.True(World.RunUntil(() => GameController.Service<DialoguesService>().enabled, 60));
                Assert.Equal("I have no crystals.", Text(Answers + "answer2/text"));
                Program.Click(Answers + "answer2");
                Assert.Equal(100, Items.GetItemCount("crystal"));
                Assert.Equal("Forge my weapon.", Text(Answers + "answer1/text"));
                Program.Click(Answers + "answer1");
                Program.Run(5);
                Assert.NotNull(GameObject.Find(Hero + "forge-window"));

                Program.Click(SlotPath(Inventory, Items.grids["inventory"], knife));
                Program.Click(Hero + "forge-window/forge/slot");
                Assert.Equal(0, Items.GetItemCount(knife));
                ClickButton(Hero + "forge-window/", "Upgrade");
                Assert.Equal(0, Items.GetItemCount("crystal"));
                Assert.False(HasButton(Hero + "forge-window/", "Upgrade"));

                Program.Execute("press Escape");
                // Exactly one rarity variant must be held. Single throws if none or several are
                // held, and the new knife must differ from the one before.
                string next = forged.Select(r => "hero_knife" + r).Single(n => Items.GetItemCount(n) == 1);
                Assert.NotEqual(knife, next);
                knife = next;
                // The hero's interaction must end before the next E.
                Program.Run(60); // the hero's interaction ends
            }
            Assert.Equal(0, Items.GetItemCount("hero_knife"));
        }
    }
}
