using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class AiTests
    {
        /// <summary>
        /// Starts a new game and puts an enemy `distance` units along +x from the current hero.
        /// </summary>
        static EnemyEntity SpawnNearHero(string type, float distance, out HealthComponent heroHealth)
        {
            World.NewGame();
            var hero = GameController.instance.playerEntity.GetCurrentCharacter();
            heroHealth = hero.GetComponent<HealthComponent>();
            var enemy = (EnemyEntity)EntityFactory.CreateInWorld(type, hero.transform.position + new Vector3(distance, 0, 0), null, true);
            return enemy;
        }

        [Fact]
        public void SpiderFromDataSeesTheHeroWalksUpAndBitesHim()
        {
            var spider = SpawnNearHero("SpiderEntity", 6, out HealthComponent hp);
            // The starting distance lets the test check later that the spider closed in by more
            // than 2 units.
            float start = hp.Amount, distance = spider.GetSimpleDistance(hp.gameObject);
            // Baseline for the exception count, which must not grow during the run.
            int exceptions = Engine.exceptionCount;

            bool bitten = World.RunUntil(() => hp.Amount < start, 900);

            Assert.True(bitten);
            Assert.Same(hp.GetComponent<GameEntity>(), spider.GetPriorityEnemy());
            Assert.True(spider.GetSimpleDistance(hp.gameObject) < distance - 2);
            Assert.Equal(exceptions, Engine.exceptionCount);
            EntityFactory.Destroy(spider);
            // Puts the hero's health back to where the test found it.
            hp.SetNewAmount(start);
        }

        // A reload node ahead of the attack lets one bite through per reload time; without it the bites follow each clip.
        [Fact]
        public void ReloadNodeGatesARepeatedAttack()
        {
            var spider = SpawnNearHero("SpiderEntity", 3, out HealthComponent hp);
            // Only this spider may bite: the world's own enemies (rooms near the start) would add or take bites.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>()) if (other != spider) EntityFactory.Destroy(other);
            float start = hp.Amount;
            // Waits for a first bite so the spider is in reach before the two trees are measured.
            Assert.True(World.RunUntil(() => hp.Amount < start, 900));
            int Bites(BTNode attack)
            {
                ((MobActionBehaviour)spider.GetActionMachine().GetIdleAction()).SetTree(new BTree(spider, attack));
                int bites = 0;
                for (int i = 0; i < 300; i++)
                {
                    // Drops are counted per step, so two hits within one step count as one bite.
                    float last = hp.Amount;
                    Engine.Step();
                    if (hp.Amount < last) bites++;
                }
                // Resets the hero's health so the second run starts from the same amount.
                hp.SetNewAmount(start);
                return bites;
            }

            int gated = Bites(new BTSequence(spider, new AI_GetEnemyTarget(spider), new AI_Reload(spider, 4f), new AI_AttackTarget(spider)));
            int free = Bites(new BTSequence(spider, new AI_GetEnemyTarget(spider), new AI_AttackTarget(spider)));

            Assert.Equal(2, gated);
            Assert.True(free >= 4, "bites without reload: " + free);
            EntityFactory.Destroy(spider);
        }

        // The hero gets out of his mech and leaves it on guard (PlayerController's tree: AI_MechAttackSequence); a spider
        // comes at the nearer of the two, the mech, and the mech takes it as its enemy and strikes it.
        [Fact]
        public void MechLeftOnGuardFightsTheSpiderThatAttacksIt()
        {
            World.NewGame();
            var players = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            players.CreateInSlot("WoodMech_1", 1, true);
            Engine.Step();
            players.ChangeSlot(0, true);
            CharacterEntity hero = players.GetSlot(), mech = players.GetSlot(1);
            // Mech 6 and spider 10 units to -x: the spider is 4 from the mech and 10 from the
            // hero.
            mech.transform.position = hero.transform.position + new Vector3(-6, 0, 0);
            var spider = (EnemyEntity)EntityFactory.CreateInWorld("SpiderEntity", hero.transform.position + new Vector3(-10, 0, 0), null, true);
            HealthComponent spiderHp = spider.healthComponent, mechHp = mech.GetComponent<HealthComponent>(), heroHp = hero.GetComponent<HealthComponent>();
            float spiderStart = spiderHp.Amount, mechStart = mechHp.Amount, heroStart = heroHp.Amount;
            int exceptions = Engine.exceptionCount;

            // The mech takes the spider as its enemy before its blow (which may kill it at once; a dead one is no one's
            // target any more).
            bool targeted = false;
            // `|=` keeps targeted true once seen, so it holds even after the spider dies and stops
            // being a target.
            bool struck = World.RunUntil(() => (targeted |= mech.GetPriorityEnemy() == spider) && spiderHp.Amount < spiderStart, 900);

            Assert.True(struck);
            Assert.True(mech.GetComponent<PlayerController>().isAiMode);
            // The mech was hurt while the hero was not: the spider went only for the mech.
            Assert.True(mechHp.Amount < mechStart);
            Assert.Equal(heroStart, heroHp.Amount);
            Assert.Equal(exceptions, Engine.exceptionCount);
            EntityFactory.Destroy(spider);
            // Takes the mech out of the player's slots again.
            players.Remove(mech);
        }

        // The Gnark boss from the data (behaviour root AI_GnarkBossAttack) fights the hero with its firstPhaseWeapon; a hit
        // that brings its health under firstPhaseHealthBound turns it to the second phase: its blows come with its second jump
        // (secondJumpWeapon) or secondPhaseWeapon.
        [Fact]
        public void GnarkBossTakesItsSecondPhaseWeaponBelowTheHealthBound()
        {
            var boss = (GnarkBossEntity)SpawnNearHero("GnarkBossEntity", 4, out HealthComponent hp);
            var weapons = boss.GetComponent<WeaponManager>();
            float start = hp.Amount;
            int exceptions = Engine.exceptionCount;

            // The first blow comes in the first phase, so the current weapon is still
            // firstPhaseWeapon.
            Assert.True(World.RunUntil(() => hp.Amount < start, 900));
            Assert.Equal(boss.config.GetString("firstPhaseWeapon"), weapons.GetCurrent().Name);
            // Restores the hero so the next drop in health shows the second-phase blow.
            hp.SetNewAmount(start);
            // Damage lands health 1 below the bound from full: MaxAmount 100, bound 0.5 gives 51,
            // leaving 49 under 50.
            boss.healthComponent.Decrease(boss.healthComponent.MaxAmount * (1 - boss.config.GetFloat("firstPhaseHealthBound")) + 1, hp.GetComponent<GameEntity>());
            Assert.True(World.RunUntil(() => hp.Amount < start, 900));

            Assert.Contains(weapons.GetCurrent().Name, new[] { boss.config.GetString("secondJumpWeapon"), boss.config.GetString("secondPhaseWeapon") });
            // The damage crosses the bound without killing the boss.
            Assert.False(boss.isDeath);
            Assert.Equal(exceptions, Engine.exceptionCount);
            EntityFactory.Destroy(boss);
            hp.SetNewAmount(start);
        }
    }
}
