/*
 * Plays the start world's story as its shipped data holds it: the shrine's prayer and destruction,
 * the first story pack handing over to the second with the villager's side quest beside it, and
 * the reputation that kills and rewards move. The helpers place the hero 1.8 m before an entity,
 * spawn a spider 1.5 m ahead of him, and fire the weapon's attack event once per frame, so no
 * aiming or animation timing is involved. Reputation is read before an action and compared after
 * it, fraction by fraction.
 */
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Host;
using SydaVio.Main.QuestSystem;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The start world's shrine, the quests after the first and the fractions' reputation, as the shipped data holds them.
    public class StoryTests
    {
        /// <summary>
        /// Read anew on each use, so it follows whichever character is current in the live
        /// GameController.
        /// </summary>
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }

        static ReputationService Reputation { get { return GameController.Service<ReputationService>(); } }

        // The hero walked up to a thing of the start room (facing it).
        static GameEntity BeforeTheHero(GameEntity thing)
        {
            World.WalkUpTo(Hero.transform, thing.transform);
            return thing;
        }

        static GameEntity ShrineBeforeTheHero()
        {
            // First throws if no environment entity carries the GUID "valley_shrine".
            return BeforeTheHero(Object.FindObjectsOfType<EnviromentEntity>().First(e => e.GUID == "valley_shrine"));
        }

        // Blows of the hero's weapon as its attack animation's "punch" event strikes them.
        static void Strike(GameEntity target)
        {
            // At most 60 blows, one frame apart, stopping as soon as the target's health state is
            // STATE_DEATH; callers assert death afterwards to catch a target that outlived them.
            for (int i = 0; i < 60 && target.GetComponent<HealthComponent>().GetState() != HealthComponent.HEALTH_STATE.STATE_DEATH; i++)
            {
                // Calls the attack event directly, as the animation's strike would, with no key
                // press.
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
        }

        static EnemyEntity SpiderBeforeTheHero()
        {
            // The "as" cast gives null if the created entity is not an EnemyEntity.
            var spider = EntityFactory.CreateInWorld("SpiderEntity", Hero.transform.position + Hero.transform.forward * 1.5f) as EnemyEntity;
            // The result is ignored: at most 10 frames for the spider to be enabled.
            World.RunUntil(() => spider.isEnabled, 10);
            return spider;
        }

        [Fact]
        public void PrayerAtTheShrineGivesAMedkitAndItsDestructionRunsItsDeathState()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            var inventory = GameController.Service<InventoryService>();
            // All medkits are removed so that the count of exactly 1 below can only come from the
            // shrine: holding 2 leaves 0.
            inventory.RemoveItems("medkit", inventory.GetItemCount("medkit")); // used up
            GameEntity shrine = ShrineBeforeTheHero();
            // The shrine must be among the controller's interactive things, else E would act on
            // something else.
            Assert.Contains(shrine, Hero.GetComponent<SydaVio.Components.ControlSystem.PlayerController>().interactiveThingsAround);

            Program.Execute("press E");
            Assert.True(World.RunUntil(() => inventory.GetItemCount("medkit") == 1, 300));
            Program.Execute("press E");
            // A condition that is never true runs all 120 frames, giving a second prayer its full
            // time to give another medkit.
            World.RunUntil(() => false, 120);
            Assert.Equal(1, inventory.GetItemCount("medkit"));

            int robots = Reputation.GetReputation(ReputationService.eFraction.ROBOT);
            Assert.True(shrine.IsAttackable(Hero));
            Strike(shrine);
            Assert.True(shrine.GetComponent<HealthComponent>().GetState() == HealthComponent.HEALTH_STATE.STATE_DEATH);
            // The key joins the shrine's GUID and "_shrine_destroyed".
            Assert.Equal("true", GameController.Service<GlobalStorageService>().GetKey("valley_shrine_shrine_destroyed"));
            // Destroying the shrine costs the ROBOT fraction exactly 50.
            Assert.Equal(robots - 50, Reputation.GetReputation(ReputationService.eFraction.ROBOT));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        [Fact]
        public void AfterFirstStepsTheStoryGivesClearTheNestAndTheVillagersSideQuestRunsBesideIt()
        {
            World.NewGame();
            var stories = GameController.Service<QuestStoryManager>();
            var runner = GameController.Service<QuestStoryRunner>();
            var quests = GameController.Service<SydaVio.QuestSystem.QuestSystem>();
            // The first two packs of the "intercom" story.
            QuestPack first = stories.GetStory("intercom").questPacks[0], second = stories.GetStory("intercom").questPacks[1];
            Assert.True(World.RunUntil(() => runner.IsRunning(first), 2000));
            // The second pack must wait until the first is completed.
            Assert.False(runner.IsRunning(second));

            // The villager gives the side quest; talked to again, no second one.
            BeforeTheHero(Object.FindObjectsOfType<EnemyEntity>().First(e => e.name.StartsWith("Villager")));
            int count = quests.GetQuests().Count;
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => quests.GetQuests().Count == count + 1, 300));
            // The new side quest is taken to be the last one in the list.
            IQuestInterface side = quests.GetQuests().Last();
            Assert.Contains("shrine", side.GetHeader().ToLower());
            Program.Run(30);
            Program.Execute("press E");
            Program.Run(30);
            // Talking to the villager a second time must not add a quest.
            Assert.Equal(count + 1, quests.GetQuests().Count);

            // Two spider fangs complete the first pack, after which the second must start.
            GameController.Service<InventoryService>().AddItem("spider_fang", 2);
            Assert.True(World.RunUntil(() => first.isCompleted && runner.IsRunning(second), 1000));

            // Clear the nest: three spiders killed; its reward moves the foxes' reputation.
            int foxes = Reputation.GetReputation(ReputationService.eFraction.FOX);
            // Spiders are spawned and killed one at a time.
            for (int i = 0; i < 3; i++)
            {
                EnemyEntity spider = SpiderBeforeTheHero();
                Strike(spider);
                Assert.True(spider.isDeath);
            }
            Assert.True(World.RunUntil(() => second.isCompleted, 600));
            // The second pack's reward raises FOX by exactly 50.
            Assert.Equal(foxes + 50, Reputation.GetReputation(ReputationService.eFraction.FOX));

            // The side quest, beside it: a prayer at the shrine.
            Assert.Equal(eQuestStatus.RUNNING, side.GetStatus());
            ShrineBeforeTheHero();
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => side.IsRewarded(), 600));
        }

        [Fact]
        public void KillingASpiderOfTheDaemonsLowersTheirReputation()
        {
            World.NewGame();
            int daemons = Reputation.GetReputation(ReputationService.eFraction.DAEMON);
            EnemyEntity spider = SpiderBeforeTheHero();
            Strike(spider);
            Assert.True(spider.isDeath);
            // Only a fall is asserted, not its size.
            Assert.True(Reputation.GetReputation(ReputationService.eFraction.DAEMON) < daemons);
        }
    }
}
