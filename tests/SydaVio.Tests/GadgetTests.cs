using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Constructions;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Services;
using SydaVio.Services.Craft;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The gadgets, the mine and the trap: each item got where a player gets it and used from its item menu (a
    // right click on its slot in the inventory, Tab).
    public class GadgetTests
    {
        /// <summary>
        /// Read anew on each use, so it follows whichever character is current at that moment.
        /// </summary>
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static InventoryService Inventory { get { return GameController.Service<InventoryService>(); } }

        // The hero gone to the room of the valley (as a walk brings him) and the first entity of the kind there, loaded.
        static T Into<T>(string room) where T : GameEntity
        {
            // First throws if the valley has no room of that name. The room point lies on the
            // ground plane: its y is the world's z, and the hero keeps his own height.
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            Hero.transform.position = new Vector3(at.x, Hero.transform.position.y, at.y);
            T found = null;
            // Only an enabled entity counts as loaded; the lambda keeps the one that ended the
            // wait, so that is the one returned.
            Assert.True(World.RunUntil(() => (found = Object.FindObjectsOfType<T>().FirstOrDefault(e => e.isEnabled)) != null, 300));
            return found;
        }

        // The base beacon of the start inventory: Use takes the hero from the landing place to his base.
        [Fact]
        public void TheBaseBeaconTakesTheHeroToHisBase()
        {
            World.NewGame();
            var bases = GameController.Service<PlayerBaseService>();
            // A new game starts off the base, so the later check shows the beacon took him there.
            Assert.False(bases.IsPlayerOnBase());
            World.FromMenu("base_teleport", "Use");
            Assert.True(World.RunUntil(() => bases.IsPlayerOnBase(), 120));
            Assert.Equal(0, Inventory.GetItemCount("base_teleport"));
        }

        // The supply box of the start inventory: its script's "Open" gives wood and stone.
        [Fact]
        public void TheSupplyBoxOpensByItsScript()
        {
            World.NewGame();
            int wood = Inventory.GetItemCount("wood");
            World.FromMenu("supply_box", "Open");
            // Wood is counted against what the start inventory holds; stone is counted outright,
            // so this holds only while a new game starts with none.
            Assert.Equal(wood + 5, Inventory.GetItemCount("wood"));
            Assert.Equal(3, Inventory.GetItemCount("stone"));
            Assert.Equal(0, Inventory.GetItemCount("supply_box"));
        }

        // The mech booster, crafted at the camp from the wood left after the wooden mech: on foot its menu has no Use; in
        // the mech Use hangs its effect (adrenaline) on the mech.
        [Fact]
        public void TheMechBoosterGivesTheMechItsEffect()
        {
            World.NewGame();
            var craft = GameController.Service<CraftService>();
            Assert.Equal("camp", craft.GetBuildingForRecipe("mech_booster"));
            Assert.True(craft.Craft(craft.FindRecipe("mech_booster")));
            // The on-foot check has to come before the mech is taken; after that the same menu
            // offers Use.
            Program.Execute("press Tab");
            World.RightClick(World.SlotOf("mech_booster"));
            Assert.DoesNotContain(": Use", Program.Texts());
            Program.Execute("press Escape");
            Program.Run(2);

            var mech = PlayerJobsTests.Mech();
            World.FromMenu("mech_booster", "Use");
            Assert.True(mech.GetComponent<DamageEffectProcessor>().IsEffectActive("adrenaline"));
            Assert.Equal(0, Inventory.GetItemCount("mech_booster"));
        }

        // The wild room's mines (placed, waiting for a mech): the hero on foot takes one with E. Equipped from its menu in
        // gadget slot 4, its key sets it at his feet; the spider that comes at him steps on it and is blown up.
        [Fact]
        public void AMineTakenInTheWildBlowsUpTheSpiderThatStepsOnIt()
        {
            World.NewGame();
            // Taken before anything happens, so any exception the engine logs during the test
            // makes the last assert fail.
            int exceptions = Engine.exceptionCount;
            MineEntity placed = Into<MineEntity>("wild");
            // The room's mines are not the player's, so the one he sets is the only enabled mine
            // that is player-owned.
            Assert.False(placed.isPlayerOwned);
            World.WalkUpTo(Hero.transform, placed.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("mine") == 1, 300));
            World.FromMenu("mine", "Equip in slot 4");
            Program.Execute("press Tab");

            var spider = Object.FindObjectsOfType<EnemyEntity>().Where(e => e.eType == "SpiderEntity" && e.isEnabled)
                .OrderBy(e => e.GetSimpleDistance(Hero.gameObject)).First();
            Program.Execute("press Alpha4");
            // Single throws unless the key set exactly one mine.
            MineEntity mine = Object.FindObjectsOfType<MineEntity>().Single(m => m.isEnabled && m.isPlayerOwned);
            // The hero steps 1.5 units straight away from the spider, off the mine, so the spider
            // coming at him has to cross it; y is zeroed to keep the step level.
            Vector3 away = Hero.transform.position - spider.transform.position;
            away.y = 0;
            Hero.transform.position += away.normalized * 1.5f;
            var hp = Hero.GetComponent<HealthComponent>();
            // His health is refilled on every step so the spider can't kill him during the
            // 1200-step wait.
            Assert.True(World.RunUntil(() => { hp.SetNewAmount(hp.MaxAmount); return spider.isDeath; }, 1200));
            // A mine that went off is gone from the scene.
            Assert.DoesNotContain(mine, Object.FindObjectsOfType<MineEntity>());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // A placed mine of the wild room blows up under the mech that steps on it.
        [Fact]
        public void APlacedMineBlowsUpUnderAMech()
        {
            World.NewGame();
            var mech = PlayerJobsTests.Mech();
            MineEntity mine = Into<MineEntity>("wild");
            var hp = mech.GetComponent<HealthComponent>();
            // The mech is put right on the mine; any loss of health shows the blast.
            mech.transform.position = mine.transform.position;
            Assert.True(World.RunUntil(() => hp.Amount < hp.MaxAmount, 120));
            Assert.DoesNotContain(mine, Object.FindObjectsOfType<MineEntity>());
        }

        // The meadow's trap (placed, open): E takes it. Used from its menu before a rabbit, it lies at the hero's feet; the
        // hero steps back, the rabbit that comes to look at him runs into it and is caught; E takes the rabbit.
        [Fact]
        public void ATrapTakenInTheMeadowCatchesARabbitAndETakesIt()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            TrapEntity placed = Into<TrapEntity>("meadow");
            World.WalkUpTo(Hero.transform, placed.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("trap") == 1, 300));

            var rabbit = Object.FindObjectsOfType<EnemyEntity>().First(e => e.eType == "RabbitEntity" && e.isEnabled);
            // Every other enemy within 40 units of the rabbit is removed so nothing else comes at
            // the hero or sets off the trap. ToList is needed because entities are destroyed while
            // the query runs.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>().Where(e => e.eType != "RabbitEntity" && e.GetSimpleDistance(rabbit.gameObject) < 40f).ToList())
                EntityFactory.Destroy(other);
            Vector3 to = rabbit.transform.position - Hero.transform.position;
            to.y = 0f;
            // 8 units from the rabbit, on the line from the hero to it; the trap is laid here.
            Hero.transform.position = rabbit.transform.position - to.normalized * 8f;
            World.FromMenu("trap", "Use");
            Program.Execute("press Tab");
            TrapEntity trap = Object.FindObjectsOfType<TrapEntity>().Single(t => t.isEnabled);
            Assert.True(trap.IsOpen());
            // Two more units back along the same line, so the trap lies between them: the hero is
            // 10 units from the rabbit and the trap is 8.
            Hero.transform.position -= to.normalized * 2f;
            // All rabbits are counted, enabled or not, so the caught one must leave the scene for
            // the count to drop by one.
            System.Func<int> rabbits = () => Object.FindObjectsOfType<EnemyEntity>().Count(e => e.eType == "RabbitEntity");
            int before = rabbits();
            Assert.True(World.RunUntil(() => !trap.IsOpen(), 2400));
            World.WalkUpTo(Hero.transform, trap.transform);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => Inventory.GetItemCount("rabbit") == 1, 300));
            Assert.Equal(before - 1, rabbits());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
