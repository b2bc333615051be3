using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.IngameMenu;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Profile;
using SydaVio.Services;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The menus and windows as a player uses them: keys, and clicks where each slot, entry and button stands.
    public class MenuTests
    {
        /// <summary>
        /// The pause menu's buttons are told apart by the number appended: 1 opens the load menu, 2
        /// the options, 3 exits to the main menu.
        /// </summary>
        const string Pause = "UI/Canvas/ui-pause-menu/Container/Buttons/Button";
        /// <summary>
        /// Ends in a slash so child paths such as "chest-window" or "menu-window/contents/item1"
        /// can be appended directly.
        /// </summary>
        const string Hero = "UI/Canvas/inventory-window/";

        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        /// <summary>
        /// Unity's GameObject.Find returns only active objects, so a hidden window counts as not
        /// shown.
        /// </summary>
        static bool Shown(string path) { return GameObject.Find(path) != null; }

        static bool Paused() { return Shown("UI/Canvas/ui-pause-menu"); }


        // Pause, Exit to menu, Yes: the world is saved and the main menu loads.
        static void ToMainMenu()
        {
            Program.Execute("press Escape");
            Program.Click(Pause + "3");
            Program.Click("UI/Canvas/ui-message/container/content-buttons/button-container-1/Yes");
            // Up to 300 steps for the save and the scene change; the main menu stands at the scene
            // root, not under UI/Canvas.
            Assert.True(World.RunUntil(() => Shown("Canvas/ui-main-menu"), 300));
            Program.Run(5);
        }

        // Back to the player's own world after the main menu, as the next test expects none.
        static void OutOfTheMenu()
        {
            Program.Click("Canvas/ui-main-menu/container/button-container-1/Play");
            World.RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000);
        }

        // The start room's one, the nearest to the landing place.
        static void Beside<T>() where T : Component
        {
            Vector3 hero = GameController.instance.playerEntity.transform.position;
            // First throws when the scene holds no object of the type.
            Transform target = UnityEngine.Object.FindObjectsOfType<T>().OrderBy(c => Vector3.Distance(c.transform.position, hero)).First().transform;
            // 1.5 units to the side, so the hero stands next to the object rather than inside it.
            GameController.instance.playerEntity.Teleport(target.position + new Vector3(1.5f, 0f, 0f));
            Program.Run(10);
        }

        [Fact]
        public void CreditsScrollToTheirEndThenClose()
        {
            World.NewGame();
            ToMainMenu();
            Program.Click("Canvas/ui-main-menu/container/button-container-4/Credits");
            Program.Run(600);
            Assert.Contains("Programming", Program.Texts());
            // The titles must close on their own; nothing here clicks them away.
            Assert.True(World.RunUntil(() => !Shown("Canvas/ui-titles"), 2000));
            OutOfTheMenu();
        }

        [Fact]
        public void EscapeOpensAndClosesThePauseMenuAgainAndAgain()
        {
            World.NewGame();
            // Three rounds, because a toggle that works once can still fail on the second open.
            for (int i = 0; i < 3; i++)
            {
                Program.Execute("press Escape");
                Program.Run(5);
                Assert.True(Paused(), "opening " + i);
                Program.Execute("press Escape");
                Program.Run(5);
                Assert.False(Paused(), "closing " + i);
            }
            // After an even number of presses the game must be unpaused again.
            Assert.False(GameController.isPaused);
        }

        [Fact]
        public void TheMainMenuAfterAGameShowsNoLoadingWindow()
        {
            World.NewGame();
            ToMainMenu();
            // A bare name with no slash finds an active object of that name anywhere in the scene.
            Assert.False(Shown("ui-preloader-window"));
            Assert.DoesNotContain("preloader", Program.Texts());
            OutOfTheMenu();
            Assert.False(Shown("ui-preloader-window"));
        }

        [Fact]
        public void LoadListsTheSlotsAndLoadsTheChosenOne()
        {
            World.NewGame();
            // Saving first is what gives the load menu its "Latest game" row.
            GameController.instance.SaveWorld();
            Program.Execute("press Escape");
            Program.Click(Pause + "1");
            Program.Run(5);
            string row = "UI/Canvas/ui-load-menu/left/scroll-content/container/row1/slotName: Latest game";
            Assert.Contains(row, Program.Texts());
            // Kept to tell the reloaded controller from the current one.
            GameController old = GameController.instance;

            Program.Click("UI/Canvas/ui-load-menu/right/content-buttons-panel/content-buttons/button1");
            // A new instance proves the slot was really loaded, not the menu merely closed.
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance != old, 2000));
            // The load pauses the game for a while, so the pause menu is checked only after that
            // ends.
            World.RunUntil(() => !GameController.isPaused, 1000);
            Assert.False(Paused());
        }

        // In the hero window a click takes the item of the slot under it and puts it down in another; a right click
        // opens that slot's item menu, whose entry does what it says; the Close button closes the window.
        [Fact]
        public void ClicksInTheHeroWindowLandOnTheSlotEntryAndButtonUnderThem()
        {
            World.NewGame();
            Program.Execute("press Tab");
            // Found before the move, so the emptied slot can be checked afterwards.
            int from = Array.FindIndex(Inventory.grids["inventory"].GetItems(), it => it != null && it.Name == "wood");
            Program.Click(World.SlotOf("wood"));
            // Slot names count from one and grid indices from zero: slot "20" is GetItem(19).
            Program.Click(World.Slots + "20");
            Assert.Equal("wood", Inventory.grids["inventory"].GetItem(19).Name);
            // An emptied slot may hold null or an item with a count of 0; both count as empty.
            Assert.True(Inventory.grids["inventory"].GetItem(from) == null || Inventory.grids["inventory"].GetItem(from).Count == 0);

            World.RightClick(World.Slots + "20");
            Assert.Contains(Hero + "menu-window/contents/item1: Drop", Program.Texts());
            Program.Click(Hero + "menu-window/contents/item1");
            // Drop removes the whole stack, not one piece.
            Assert.Equal(0, Inventory.GetItemCount("wood"));

            Program.Click(Hero + "content-buttons/button2");
            Assert.False(Shown("UI/Canvas/inventory-window"));
        }

        // The start room's chest: E opens it beside the inventory, Take all moves its items into the inventory.
        [Fact]
        public void TakeAllEmptiesTheChest()
        {
            World.NewGame();
            Beside<SydaVio.Components.Nature.ChestComponent>();
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Shown(Hero + "chest-window"), 120));
            // The grid is read from the hero window's chest control, the one Take all works on.
            InventoryGrid chest = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().GetGrid();
            // The chest must start with at least one item, or Take all would prove nothing.
            Assert.True(chest.GetItems().Any(i => i != null && i.Count > 0));

            Program.Click(Hero + "chest-window/content-buttons/button1");
            Assert.DoesNotContain(chest.GetItems(), i => i != null && i.Count > 0);
        }

        // The chest window's lists hold every row their code fills: opened by the pad's button, the pad's left into the
        // inventory shows its five pad buttons; then, by the mouse, the medkit's item menu (Use, Move to chest, Drop and
        // four gadget slots) to its last row, which a click reaches.
        [Fact]
        public void TheChestWindowsListsHoldEveryRow()
        {
            World.NewGame();
            Beside<SydaVio.Components.Nature.ChestComponent>();
            // Counted before the pad input; any exception thrown while the lists fill fails the
            // test at the end.
            int exceptions = Engine.exceptionCount;
            Program.Execute("pad Action1 down");
            Program.Execute("pad Action1 up");
            Assert.True(World.RunUntil(() => Shown(Hero + "chest-window"), 120));
            Program.Execute("pad DPadLeft down");
            Program.Execute("pad DPadLeft up");
            // A fifth button row, Close, shows the pad's list was filled to its end.
            Assert.Contains(Hero + "content-buttons/button5/Text: Close", Program.Texts());

            World.RightClick(World.SlotOf("medkit"));
            // Use, Move to chest, Drop and four gadget slots make seven rows; item7 is the last.
            Assert.Contains(Hero + "menu-window/contents/item7: Equip in slot 4", Program.Texts());
            Program.Click(Hero + "menu-window/contents/item7");
            var gadgets = GameController.Service<UIWindowServices>().GetWindow<SydaVio.UI.UISystem.Gadgets.UIGadgetWindow>().GetControl<UIGadgetController>();
            // Save is indexed from zero, so slot 4 is [3].
            Assert.Equal("medkit", gadgets.Save()[3]);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // Options: the right arrow of the music volume raises it, Apply saves it where the next start reads it.
        [Fact]
        public void ApplySavesTheChangedOption()
        {
            World.NewGame();
            Program.Execute("press Escape");
            Program.Click(Pause + "2");
            Program.Run(5);
            string item = "UI/Canvas/ui-options-menu/container/options-content/content/item1/";
            Assert.Contains(item + "title: Music volume", Program.Texts());
            // Read before the click, so the check needs no known step size.
            float before = OptionsManager.MusicVolume;

            Program.Click(item + "switcher/right");
            Program.Click("UI/Canvas/ui-options-menu/container/content-buttons/button1");
            Assert.False(Shown("UI/Canvas/ui-options-menu"));
            // Read from the settings file rather than from OptionsManager, as the next start would
            // read it.
            var saved = (Hashtable)SydaVio.Helpers.BinarySerializer.Deserialize(UserProfileManager.GetSaveDirectory() + "settings.dat");
            Assert.True(Convert.ToSingle(saved["music_volume"]) > before);
            Program.Execute("press Escape");
        }

        [Fact]
        public void TheCampWindowListsItsRecipes()
        {
            World.NewGame();
            Beside<SydaVio.Entities.Constructions.CampEntity>();
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Shown("UI/Canvas/camp-window"), 120));
            Program.Run(2);
            string texts = Program.Texts();
            Assert.Contains("UI/Canvas/camp-window/header/tabs/tab-container/craft/Text: Craft", texts);
            // Assert.Contains on strings matches a substring, so a path without the UI/Canvas
            // prefix still matches.
            Assert.Contains("camp-window/craft-contents/left/list/container/Panel/item/name: Medkit", texts);
            Assert.Contains("camp-window/craft-contents/left/list/container/Panel/category/name: Gadgets", texts);
        }

        // The purchase offer stands apart from Play: a click on it starts no game.
        [Fact]
        public void ThePurchaseButtonIsNotOverPlay()
        {
            World.NewGame();
            ToMainMenu();
            Program.Click("Canvas/ui-purchase-game");
            Program.Run(5);
            Assert.True(Shown("Canvas/ui-main-menu"));
            Assert.False(Shown("Canvas/ui-load-menu"));
            // No controller while in the main menu means no game was started by the click.
            Assert.Null(GameController.instance);
            OutOfTheMenu();
        }

        // The texts of the HUD, the pause menu, the options and the hero window's tabs are all translated, and the
        // quest tracking help names its key.
        [Fact]
        public void EveryTextOnScreenIsTranslated()
        {
            World.NewGame();
            string shown = Program.Texts();
            Program.Execute("press Escape");
            Program.Run(5);
            Program.Click(Pause + "2");
            shown += Program.Texts();
            Program.Click("UI/Canvas/ui-options-menu/container/header/tabs/tab-container/video");
            shown += Program.Texts();
            // The first Escape closes the options, the second the pause menu.
            Program.Execute("press Escape");
            Program.Execute("press Escape");
            // Each key is pressed twice, so every window opens and closes before the next.
            foreach (string tab in new[] { "I", "J", "M", "P" })
            {
                Program.Execute("press " + tab);
                Program.Run(3);
                shown += Program.Texts();
                Program.Execute("press " + tab);
            }
            // Texts are listed as "path: text"; no text on any of these screens may begin with an
            // underscore.
            Assert.DoesNotContain(": _", shown);
            var untracked = new CustomQuestNotificationCard("untracked", "", "", QuestNotificationCard.ePriority.NORMAL);
            Assert.Equal("Press T to track the quest.", untracked.GetAdditionalInfo());
        }

        // The old letter of the start inventory: "Read" in its item menu opens the story window with its text.
        [Fact]
        public void ReadingTheLetterOpensTheStoryWindow()
        {
            World.NewGame();
            Program.Execute("press Tab");
            World.RightClick(World.SlotOf("old_letter"));
            Assert.Contains(Hero + "menu-window/contents/item1: Read", Program.Texts());
            Program.Click(Hero + "menu-window/contents/item1");
            Program.Run(2);
            // The story window is closed even when the assertion fails, so later tests do not
            // start with it open.
            try
            {
                Assert.Contains("ui-story-window/header/Text: A letter from home", Program.Texts());
            }
            finally
            {
                if (Shown("UI/Canvas/ui-story-window")) Program.Click("UI/Canvas/ui-story-window/content-buttons/button1");
            }
            Assert.False(Shown("UI/Canvas/ui-story-window"));
        }
    }
}
