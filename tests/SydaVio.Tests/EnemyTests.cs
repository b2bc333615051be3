using System.Collections.Generic;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Enemy;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Drop;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Host;
using SydaVio.Services.Money;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // A spider placed in front of the hero as the spawners place it, and struck with the hero's weapon as the attack
    // animation's "punch" event strikes (Weapon.OnAnimationAttack: the damage block through DamageProcessor).
    public class EnemyTests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }

        // What the player owns of an item: money goes to the MoneyService (which shows only whether it can pay), the rest
        // to the inventory.
        static int Owned(string item)
        {
            // Items with no tag default to "" and are counted in the inventory.
            if (ConfigDatabase.instance.GetSection("items", item).GetString("tag", "") != "money")
            {
                return GameController.Service<InventoryService>().GetItemCount(item);
            }
            int coins = 0;
            while (GameController.Service<MoneyService>().CanDecrease(coins + 1)) coins++;
            return coins;
        }

        static EnemyEntity SpawnSpider(float distance = 1.5f)
        {
            // The spider is created only once the game is no longer paused.
            World.RunUntil(() => !GameController.isPaused, 300);
            var spider = EntityFactory.CreateInWorld("SpiderEntity", Hero.transform.position + Hero.transform.forward * distance) as EnemyEntity;
            World.RunUntil(() => spider.isEnabled, 10);
            return spider;
        }

        static int Strike()
        {
            int blows = 0;
            // The attack returns false once no blow lands. The cap of 50 ends the loop if the
            // spider never dies.
            while (Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0) && blows < 50)
            {
                blows++;
                // One step between blows lets each hit, and the death, be processed before the
                // next swing.
                Engine.Step();
            }
            return blows;
        }

        [Fact]
        public void SpiderFromPrefabsLoadsItsConfigComponentsAndDiesUnderTheHerosBlows()
        {
            World.NewGame();
            // component_0 of enemies.ini: regeneration, a tenth of its health a second while the spider has no target
            // (one out of the hero's sight).
            EnemyEntity far = SpawnSpider(40f);
            HealthComponent farHealth = far.GetComponent<HealthComponent>();
            Assert.NotNull(far.GetComponent<RegenerationComponent>());
            farHealth.Decrease(farHealth.MaxAmount / 2);
            float hurt = farHealth.Amount;
            // Runs 70 steps, with no stop condition.
            World.RunUntil(() => false, 70);
            // The gain must be at least a tenth of the configured hp and at most a tenth of
            // MaxAmount. For example, with hp 30 and MaxAmount 30 both bounds are 3.
            Assert.InRange(farHealth.Amount - hurt, 0.1f * far.config.GetFloat("hp"), 0.1f * farHealth.MaxAmount);
            // Health run out with no blow (no hitter, as a burn or a poison takes it) is death all the same.
            farHealth.Decrease(farHealth.MaxAmount);
            Assert.True(far.isDeath);
            EntityFactory.Destroy(far);

            EnemyEntity spider = SpawnSpider();
            Assert.Equal("SpiderEntity", spider.eType);
            Assert.Contains(spider, RaycastHelper.GetEntitiesInRadius(spider.transform.position, 1f));
            HealthComponent health = spider.GetComponent<HealthComponent>();
            Assert.True(health.MaxAmount >= 30f && health.IsMaxAmount());

            // Existing loot is remembered so only this spider's drops are cleaned up afterwards.
            var before = new HashSet<Droppable>(Object.FindObjectsOfType<Droppable>().Where(d => d.count > 0));
            int blows = Strike();
            // A single blow must not kill it.
            Assert.True(blows > 1);
            Assert.Equal(HealthComponent.HEALTH_STATE.STATE_DEATH, health.GetState());
            Assert.True(spider.isDeath);
            Assert.False(spider.IsAttackable(Hero));

            // A dead spider takes no more blows, and health can't be taken below death.
            Assert.Equal(0, Strike());
            health.Decrease(10f);
            Assert.Equal(HealthComponent.HEALTH_STATE.STATE_DEATH, health.GetState());

            // deathTimeout, then the death coroutine puts the body under the ground until it respawns.
            float y = spider.transform.position.y;
            World.RunUntil(() => spider.transform.position.y < y - 50f, 400);
            Assert.True(spider.transform.position.y < y - 50f);
            EntityFactory.Destroy(spider);
            // New loot is destroyed so later tests in the same world do not pick it up.
            foreach (var d in Object.FindObjectsOfType<Droppable>().Where(d => d.count > 0 && !before.Contains(d))) EntityFactory.Destroy(d);
            Assert.DoesNotContain(spider, RaycastHelper.GetEntitiesInRadius(Hero.transform.position, 5f));
        }

        [Fact]
        public void KilledSpidersLootFallsToTheGroundAndTheInteractKeyTakesItIntoTheInventory()
        {
            // The first quest (two spider fangs; it pays money and a medkit) is finished first, so that only the loot counts.
            World.NewGame();
            var quests = GameController.Service<QuestSystem.QuestSystem>();
            World.RunUntil(() => quests.GetQuests().Count > 0, 600);
            var firstSteps = quests.GetQuests()[0]; // the story's first quest (the next ones run on)
            // Fangs are added only if the quest is not yet rewarded, so they are never counted
            // twice.
            if (!firstSteps.IsRewarded()) GameController.Service<InventoryService>().AddItem("spider_fang", 2);
            Assert.True(World.RunUntil(() => firstSteps.IsRewarded(), 120));
            EnemyEntity spider = SpawnSpider();
            // Exceptions are counted from after the quest setup, so only the kill and the pickup
            // are checked.
            int exceptions = Engine.exceptionCount;
            var before = new HashSet<Droppable>(Object.FindObjectsOfType<Droppable>().Where(d => d.count > 0));
            Strike();
            List<Droppable> loot = Object.FindObjectsOfType<Droppable>().Where(d => d.count > 0 && !before.Contains(d)).ToList();
            Assert.NotEmpty(loot);

            var facade = GameController.instance.worldFacade;
            // Loot must appear above the ground, so the next wait really checks that it falls.
            Assert.All(loot, d => Assert.True(d.transform.position.y > facade.GetHeight(d.transform.position)));
            World.RunUntil(() => loot.All(d => d.transform.position.y <= facade.GetHeight(d.transform.position)), 200);
            Assert.All(loot, d => Assert.Equal(facade.GetHeight(d.transform.position), d.transform.position.y, 3));

            // Expected totals are taken before pickup: what is owned now plus the sum of the
            // dropped counts, per item.
            var expected = loot.GroupBy(d => d.item).ToDictionary(g => g.Key, g => Owned(g.Key) + g.Sum(d => d.count));
            // The hero at the loot, the pointer on it (what is under the pointer wins over what is around him): its label
            // shows, and holding the interact key draws in all the loot around.
            Hero.transform.position = loot[0].transform.position;
            // Steps are run so the move takes effect before the pointer is placed over the loot.
            World.RunUntil(() => false, 10);
            Input.mousePosition = Camera.main.WorldToScreenPoint(loot[0].transform.position);
            World.RunUntil(() => false, 10);
            Assert.Contains(loot, d => Program.Texts().Contains("UIMouseUnderLabel: [E] " + TranslationsDataBase.GetString(d.GetInteractLabel())));
            Input.SetKey(KeyCode.E, true);
            bool taken = World.RunUntil(() => loot.All(d => d.count == 0), 300);
            // The key is released even if pickup timed out, and only then is the result asserted.
            Input.SetKey(KeyCode.E, false);
            Engine.Step();
            Assert.True(taken);
            foreach (var e in expected) Assert.Equal(e.Value, Owned(e.Key));
            // Picked-up loot is deactivated, not left lying with a count of zero.
            Assert.All(loot, d => Assert.False(d.gameObject.activeSelf));
            Assert.Equal(exceptions, Engine.exceptionCount);
            EntityFactory.Destroy(spider);
        }
    }
}
