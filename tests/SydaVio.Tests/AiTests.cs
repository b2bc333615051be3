using SydaVio.AI.Moving;
using SydaVio.AI.Targeting;
using SydaVio.AI.Timeout;
using SydaVio.BTrees;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class AiTests
    {
        static EnemyEntity SpawnNearHero(string type, float distance, out HealthComponent heroHealth)
        {
            World.EnsureLoaded();
            var hero = GameController.instance.playerEntity.GetCurrentCharacter();
            heroHealth = hero.GetComponent<HealthComponent>();
            var enemy = (EnemyEntity)EntityFactory.CreateInWorld(type, hero.transform.position + new Vector3(distance, 0, 0), null, true);
            return enemy;
        }

        [Fact]
        public void SpiderFromDataSeesTheHeroWalksUpAndBitesHim()
        {
            var spider = SpawnNearHero("Spider", 6, out HealthComponent hp);
            float start = hp.Amount, distance = spider.GetSimpleDistance(hp.gameObject);
            int exceptions = Engine.exceptionCount;

            bool bitten = World.RunUntil(() => hp.Amount < start, 900);

            Assert.True(bitten);
            Assert.Same(hp.GetComponent<GameEntity>(), spider.GetPriorityEnemy());
            Assert.True(spider.GetSimpleDistance(hp.gameObject) < distance - 2);
            Assert.Equal(exceptions, Engine.exceptionCount);
            EntityFactory.Destroy(spider);
            hp.SetNewAmount(start);
        }

        // A reload node ahead of the attack lets one bite through per reload time; without it the bites follow each clip.
        [Fact]
        public void ReloadNodeGatesARepeatedAttack()
        {
            var spider = SpawnNearHero("Spider", 3, out HealthComponent hp);
            float start = hp.Amount;
            Assert.True(World.RunUntil(() => hp.Amount < start, 900));
            int Bites(BTNode attack)
            {
                ((MobActionBehaviour)spider.GetActionMachine().GetIdleAction()).SetTree(new BTree(spider, attack));
                int bites = 0;
                for (int i = 0; i < 300; i++)
                {
                    float last = hp.Amount;
                    Engine.Step();
                    if (hp.Amount < last) bites++;
                }
                hp.SetNewAmount(start);
                return bites;
            }

            int gated = Bites(new BTSequence(spider, new AI_GetEnemyTarget(spider), new AI_Reload(spider, 4f), new AI_AttackTarget(spider)));
            int free = Bites(new BTSequence(spider, new AI_GetEnemyTarget(spider), new AI_AttackTarget(spider)));

            Assert.Equal(2, gated);
            Assert.True(free >= 4, "bites without reload: " + free);
            EntityFactory.Destroy(spider);
        }
    }
}
