using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The spider female's young, the Iglocin's toxic breath and the angry runner's root motion, met where the valley's
    // rooms hold them (rooms/nest.xml, rooms/retkin_camp.xml).
    public class EnemyKindsCTests
    {
        /// <summary>
        /// The hero is looked up again on every use, so a call always reaches the character the
        /// player entity holds at that moment.
        /// </summary>
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHealth { get { return Hero.GetComponent<HealthComponent>(); } }

        // A new game; the hero comes into the room and stops at the distance before the first of the kind there, which
        // is left alone with him (the room's other kinds and wandering spiders taken away).
        static EnemyEntity Meet(string type, string room, float distance)
        {
            EnemyEntity enemy = EnemyKindsATests.Meet(type, room, distance);
            // Any other enemy within 40 m is destroyed, so only this enemy's attacks and reactions
            // can change the hero's health or the count of young.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>().Where(e => e != enemy && e.GetSimpleDistance(enemy.gameObject) < 40f).ToList())
                EntityFactory.Destroy(other);
            return enemy;
        }

        // Hurt by the hero's blows (more than her hpCastPercent), the female brings forth her young at her respawn
        // place (herself), and they go for the hero.
        [Fact]
        public void SpiderFemaleSpawnsHerYoungWhenHurt()
        {
            var female = Meet("SpiderFemaleEntity", "nest", 2.5f);
            int exceptions = Engine.exceptionCount;
            // Only enabled shooters count, so one that exists but is not yet enabled is not taken
            // for her young.
            System.Func<EnemyEntity> young = () => Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.eType == "SpiderShooterEntity" && e.isEnabled);
            // Blows start only after she has picked a target, within 300 steps.
            Assert.True(World.RunUntil(() => female.GetPriorityEnemy() != null, 300));
            // No young may exist before she is hurt; otherwise the loop below would pass without
            // any blow.
            Assert.Null(young());
            // At most 20 blows, and the loop stops at the first young that appears.
            for (int i = 0; i < 20 && young() == null; i++)
            {
                // The hero is turned toward her before each blow, so he still aims at her after
                // she moves.
                Hero.transform.rotation = Quaternion.LookRotation(female.transform.position - Hero.transform.position);
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                World.RunUntil(() => young() != null, 30);
            }
            EnemyEntity spider = young();
            Assert.NotNull(spider);
            // The young must appear within her castRadius of her.
            Assert.True(spider.GetSimpleDistance(female.gameObject) < female.config.GetFloat("castRadius"));
            Assert.Same(Hero, spider.GetPriorityEnemy());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // Out of reach of its paws the Iglocin breathes poison (its Toxic clip starts the FireFX breath): it hurts the
        // hero, not the Iglocin's own legs.
        [Fact]
        public void IglocinToxicBreathHurtsTheHeroFromAfar()
        {
            // At 9 m the hero is beyond her paws, so any damage has to come from the breath.
            var iglocin = Meet("IglocinEntity", "nest", 9f);
            int exceptions = Engine.exceptionCount;
            Animator animator = iglocin.GetComponent<Animator>();
            // Allows up to 900 steps for the first damage to the hero.
            Assert.True(World.RunUntil(() => HeroHealth.Amount < HeroHealth.MaxAmount, 900));
            // The damage must land while state 0 plays Toxic, not during a paw attack.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Toxic"));
            // The Iglocin's own health must stay full, so the breath has not hurt it.
            Assert.True(iglocin.healthComponent.IsMaxAmount());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The angry runner, its Animator applying root motion, runs the ten metres to the hero in its Run state (its
        // mover stopped) and strikes him at the end.
        [Fact]
        public void AngryRunnerRunsToTheHeroByRootMotion()
        {
            // At 1.8 m the runner notices the hero. He is then moved 10 m away, so it has to run.
            var runner = Meet("RootMotionAngryRunEntity", "retkin_camp", 1.8f);
            int exceptions = Engine.exceptionCount;
            Assert.True(World.RunUntil(() => runner.GetPriorityEnemy() != null, 300));
            // The hero is placed along the runner's forward, so the run is a straight line.
            Hero.transform.position = runner.transform.position + runner.transform.forward * 10f;
            Animator animator = runner.GetComponent<Animator>();
            Assert.True(World.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Run"), 600));
            // Distance is measured from the moment Run starts.
            Vector3 start = runner.transform.position;
            // The result is not checked; a run that never ends still fails the distance check
            // below.
            World.RunUntil(() => !animator.GetCurrentAnimatorStateInfo(0).IsName("Run"), 600);
            // The runner must cover more than half of the 10 m.
            Assert.True((runner.transform.position - start).magnitude > 5f);
            // Health is refilled so a hit before the run is not taken for the strike at its end.
            HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
            Assert.True(World.RunUntil(() => HeroHealth.Amount < HeroHealth.MaxAmount, 300));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
