/*
 * Checks that saving through the pause menu and continuing with Play brings back the player's
 * position and items. The test moves the player and runs frames so the move settles. It records
 * that position and the stone count it expects, then adds the two stones. It exits through the
 * pause menu and its Yes, and checks that the running world is gone before Play loads the save.
 * Exceptions are counted only from after the new game has started.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class SaveTests
    {
        // Pause menu → "Exit to menu" → Yes saves the world and goes back to the main menu; Play continues that world
        // with the player where he was and the items he had.
        [Fact]
        public void ASavedWorldContinuedWithPlayComesBackWithWhatWasSaved()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            GameController.instance.playerEntity.Teleport(GameController.instance.playerEntity.transform.position + new Vector3(4f, 0f, 3f));
            Program.Run(5);
            Vector3 saved = GameController.instance.playerEntity.transform.position;
            // The expected count is taken before the two stones are added, so the check at the end
            // only passes if they were saved: holding 3 stones gives 5.
            int stones = GameController.Service<InventoryService>().GetItemCount("stone") + 2;
            GameController.Service<InventoryService>().AddItem("stone", 2);

            Program.Execute("press Escape");
            Program.Click("UI/Canvas/ui-pause-menu/Container/Buttons/Button3");
            Program.Click("UI/Canvas/ui-message/container/content-buttons/button-container-1/Yes");
            Program.Run(5);
            // A null instance shows the world was unloaded, so the values read after Play come
            // from loading the save.
            Assert.Null(GameController.instance);
            Program.Click(World.Play);
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null, 2000));

            Assert.Equal(saved, GameController.instance.playerEntity.transform.position);
            // Both the player entity and its current character must stand at the saved point.
            Assert.Equal(saved, GameController.instance.playerEntity.GetCurrentCharacter().transform.position);
            Assert.Equal(stones, GameController.Service<InventoryService>().GetItemCount("stone"));
            // Waits up to 600 frames for the pause after the load to end before exceptions are
            // compared.
            Assert.True(World.RunUntil(() => !GameController.isPaused, 600));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
