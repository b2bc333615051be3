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
using SydaVio.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The start world's shrine, the quests after the first and the fractions' reputation, as the shipped data holds them.
    public class StoryTests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }

        static ReputationService Reputation { get { return GameController.Service<ReputationService>(); } }

        // The shrine of the start room, with the hero walked up to it (facing it).
        static GameEntity ShrineBeforeTheHero()
        {
            var shrine = Object.FindObjectsOfType<EnviromentEntity>().First(e => e.GUID == "valley_shrine");
            Vector3 to = shrine.transform.position - Hero.transform.position;
            to.y = 0f;
            Hero.transform.position = shrine.transform.position - to.normalized * 1.8f;
            Hero.transform.rotation = Quaternion.LookRotation(to);
            Program.Run(10);
            return shrine;
        }

        // Blows of the hero's weapon as its attack animation's "punch" event strikes them.
        static void Strike(GameEntity target)
        {
            for (int i = 0; i < 60 && target.GetComponent<HealthComponent>().GetState() != HealthComponent.HEALTH_STATE.STATE_DEATH; i++)
            {
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
        }

        static EnemyEntity SpiderBeforeTheHero()
        {
            var spider = EntityFactory.CreateInWorld("Spider", Hero.transform.position + Hero.transform.forward * 1.5f) as EnemyEntity;
            World.RunUntil(() => spider.isEnabled, 10);
            return spider;
        }

        [Fact]
        public void PrayerAtTheShrineGivesAMedkitAndItsDestructionRunsItsDeathState()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            var inventory = GameController.Service<InventoryService>();
            inventory.RemoveItems("medkit", inventory.GetItemCount("medkit")); // used up
            GameEntity shrine = ShrineBeforeTheHero();
            Assert.Contains(shrine, Hero.GetComponent<SydaVio.Components.ControlSystem.PlayerController>().interactiveThingsAround);

            Program.Execute("press E");
            Assert.True(World.RunUntil(() => inventory.GetItemCount("medkit") == 1, 300));
            Program.Execute("press E");
            World.RunUntil(() => false, 120);
            Assert.Equal(1, inventory.GetItemCount("medkit"));

            int robots = Reputation.GetReputation(ReputationService.eFraction.ROBOT);
            Assert.True(shrine.IsAttackable(Hero));
            Strike(shrine);
            Assert.True(shrine.GetComponent<HealthComponent>().GetState() == HealthComponent.HEALTH_STATE.STATE_DEATH);
            Assert.Equal("true", GameController.Service<GlobalStorageService>().GetKey("valley_shrine_shrine_destroyed"));
            Assert.Equal(robots - 50, Reputation.GetReputation(ReputationService.eFraction.ROBOT));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        [Fact]
        public void AfterFirstStepsTheStoryGivesClearTheNestAndTheRadiosSideQuestRunsBesideIt()
        {
            World.NewGame();
            var stories = GameController.Service<QuestStoryManager>();
            var runner = GameController.Service<QuestStoryRunner>();
            QuestPack first = stories.GetStory("intercom").questPacks[0], second = stories.GetStory("intercom").questPacks[1];
            QuestPack side = stories.GetStory("intercom_casual").questPacks[0];
            Assert.True(World.RunUntil(() => runner.IsRunning(first) && runner.IsRunning(side), 2000));
            Assert.False(runner.IsRunning(second));

            GameController.Service<InventoryService>().AddItem("spider_fang", 2);
            Assert.True(World.RunUntil(() => first.isCompleted && runner.IsRunning(second), 1000));

            // Clear the nest: three spiders killed; its reward moves the foxes' reputation.
            int foxes = Reputation.GetReputation(ReputationService.eFraction.FOX);
            for (int i = 0; i < 3; i++)
            {
                EnemyEntity spider = SpiderBeforeTheHero();
                Strike(spider);
                Assert.True(spider.isDeath);
            }
            Assert.True(World.RunUntil(() => second.isCompleted, 600));
            Assert.Equal(foxes + 50, Reputation.GetReputation(ReputationService.eFraction.FOX));

            // The side quest: a prayer at the shrine.
            Assert.False(side.isCompleted);
            ShrineBeforeTheHero();
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => side.isCompleted, 600));
            Assert.False(runner.IsRunning(side));
        }

        [Fact]
        public void KillingASpiderOfTheDaemonsLowersTheirReputation()
        {
            World.NewGame();
            int daemons = Reputation.GetReputation(ReputationService.eFraction.DAEMON);
            EnemyEntity spider = SpiderBeforeTheHero();
            Strike(spider);
            Assert.True(spider.isDeath);
            Assert.True(Reputation.GetReputation(ReputationService.eFraction.DAEMON) < daemons);
        }
    }
}
