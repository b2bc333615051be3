using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The GDS scripts as the game runs them: the start room's shrine's control script (data/config/gds/scripts/shrine/shrine.gds)
    // gives a medkit on INTERACT unless the player has one (Not="true") and marks itself on DEATH; the global script
    // of globalscripts.ini notes the first spider fang.
    public class ScriptMachineTests
    {
        static int exceptions;

        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        static GameEntity PlaceShrine()
        {
            World.NewGame();
            exceptions = Engine.exceptionCount;
            World.RunUntil(() => !GameController.isPaused, 300);
            // The start room's shrine, the hero walked up to it (facing it).
            var player = GameController.instance.playerEntity.GetCurrentCharacter();
            var shrine = Object.FindObjectsOfType<EnviromentEntity>().First(e => e.GUID == "valley_shrine");
            World.WalkUpTo(player.transform, shrine.transform);
            return shrine;
        }

        static void PressInteract()
        {
            Program.Execute("press E");
            Program.Run(60);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        [Fact]
        public void ShrineScriptGivesAMedkitOnInteractAndMarksTheBankOnDeath()
        {
            var shrine = PlaceShrine();
            Inventory.RemoveItems("medkit", Inventory.GetItemCount("medkit"));

            PressInteract();
            Assert.Equal(1, Inventory.GetItemCount("medkit"));

            shrine.GetComponent<HealthComponent>().Decrease(100f, GameController.instance.playerEntity);
            Assert.Equal("true", GameController.Service<GlobalStorageService>().GetKey(shrine.GUID + "_shrine_destroyed"));
        }

        [Fact]
        public void NotTrueInvertsTheConditionSoAPlayerWithAMedkitGetsNone()
        {
            var shrine = PlaceShrine();
            Inventory.RemoveItems("medkit", Inventory.GetItemCount("medkit"));
            Inventory.AddItem("medkit", 2);

            PressInteract();
            var context = GameController.Service<GlobalStorageService>().GetScriptMachineContext(shrine.GUID + shrine.config.GetString("controlScript"));
            Assert.Equal("1", context["interact_number"]);
            Assert.Equal(2, Inventory.GetItemCount("medkit"));
        }

        [Fact]
        public void GlobalScriptRunsOnTheItemAddedEvent()
        {
            World.NewGame();
            var bank = GameController.Service<GlobalStorageService>();
            bank.SetKey("spider_fang_found", null);

            Inventory.AddItem("spider_fang", 1);
            Assert.Equal("true", bank.GetKey("spider_fang_found"));
        }
    }
}
