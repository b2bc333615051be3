using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using Xunit;

namespace SydaVio.Tests
{
    // The GDS scripts as the game runs them: the global script of globalscripts.ini notes the first spider fang.
    public class ScriptMachineTests
    {
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        [Fact]
        public void GlobalScriptRunsOnTheItemAddedEvent()
        {
            World.NewGame();
            var bank = GameController.Service<GlobalStorageService>();
            // The key is cleared first, so "true" can only come from the add below.
            bank.SetKey("spider_fang_found", null);

            Inventory.AddItem("spider_fang", 1);
            // Read with no frame run, so the script runs within the item-added event itself.
            Assert.Equal("true", bank.GetKey("spider_fang_found"));
        }
    }
}
