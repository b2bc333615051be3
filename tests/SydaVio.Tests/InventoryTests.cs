/*
 * Drives the loaded game as a player would. Each test starts a new game, adds items through the
 * inventory service, applies keys or popup actions, and checks health, item counts, active effects
 * and open windows. The service and window properties look them up on every access, so they follow
 * whatever controller the latest World.NewGame set up.
 */
using System.Collections.Generic;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Main.Helpers;
using SydaVio.Services;
using SydaVio.UI.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.UI.UISystem.PauseMenu;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // Using items and the hero window, in the loaded world.
    public class InventoryTests
    {
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        static UIHeroWindow HeroWindow { get { return GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>(); } }

        // The inventory window's slot that holds an item, as the player sees it.
        static UISlot SlotOf(string item)
        {
            // Takes the index of the first grid entry holding the item with a positive count and
            // returns the UI child at that index. This relies on the grid's children matching the
            // item order, and the item must be present, since a miss gives -1.
            int i = System.Array.FindIndex(Inventory.grids["inventory"].GetItems(), it => it != null && it.Name == item && it.Count > 0);
            return GameObject.Find("UI/Canvas/inventory-window/inventory-contents/right/mech-info/inventory-grid/inventory").transform.GetChild(i).GetComponent<UISlot>();
        }

        [Fact]
        public void AMedkitOnTheGadgetKeyHealsAndAnElixirFromTheInventoryMenuTakesEffect()
        {
            World.NewGame();
            CharacterEntity hero = GameController.instance.playerEntity.GetCurrentCharacter();
            var health = hero.GetComponent<HealthComponent>();
            // Health is set to 40 so the gadget key's medkit must bring it to exactly 70.
            health.SetNewAmount(40);
            Inventory.AddItem("medkit", 1);
            int medkits = Inventory.GetItemCount("medkit");

            Program.Execute("press Alpha1");
            Assert.Equal(70, health.Amount);
            Assert.Equal(medkits - 1, Inventory.GetItemCount("medkit"));

            Inventory.AddItem("elixir_regeneration", 1);
            // The window is opened first so the inventory grid that SlotOf searches exists.
            HeroWindow.SetActive(true);
            var actions = new List<UIPopupAction>();
            PopupHelper.PushGadgetAction(SlotOf("elixir_regeneration"), actions);
            // The action is matched by its untranslated key text, and exactly one must be offered.
            actions.Single(a => a.text == "_DRINK_ELIXIR").Execute();
            Assert.True(hero.GetComponent<DamageEffectProcessor>().IsEffectActive("elixir_regeneration"));
            Assert.False(HeroWindow.gameObject.activeSelf);
            // Regeneration acts over time, so frames run until health passes 70, up to 200.
            World.RunUntil(() => health.Amount > 70, 200);
            Assert.True(health.Amount > 70);
        }

        [Fact]
        public void TheInventoryKeyOpensTheHeroWindowAndEscapeClosesIt()
        {
            World.NewGame();
            Assert.False(HeroWindow.gameObject.activeSelf);

            Program.Execute("press I");
            Assert.True(HeroWindow.gameObject.activeSelf);
            Assert.Contains("inventory-window/header/tab-container/inventory/Text: Inventory", Program.Texts());

            // Escape closes the hero window without also opening the pause menu, as the last check
            // confirms.
            Program.Execute("press Escape");
            Assert.False(HeroWindow.gameObject.activeSelf);
            Assert.DoesNotContain("inventory-window", Program.Texts());
            Assert.False(GameController.Service<UIWindowServices>().GetWindow<UIPauseMenuWindow>().gameObject.activeSelf);
        }
    }
}
