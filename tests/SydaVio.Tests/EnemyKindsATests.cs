using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The kinds of the custom AI folders, met where the valley's rooms hold them (the README names the rooms): the hero
    // comes to the room (the test puts him there, as walking would), the kind sees him, fights with its own nodes, and
    // dies under his blows.
    public class EnemyKindsATests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHealth { get { return Hero.GetComponent<HealthComponent>(); } }

        // A new game; the hero walks into the room and stops at the given distance from the first of the kind there.
        static EnemyEntity Meet(string type, string room, float distance)
        {
            World.NewGame();
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            Hero.transform.position = new Vector3(at.x, Hero.transform.position.y, at.y);
            EnemyEntity enemy = null;
            Assert.True(World.RunUntil(() => (enemy = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.eType == type && e.isEnabled)) != null, 300));
            Hero.transform.position = enemy.transform.position + new Vector3(distance, 0, 0);
            return enemy;
        }

        static bool HeroHurt(int frames)
        {
            HealthComponent hp = HeroHealth;
            hp.SetNewAmount(hp.MaxAmount);
            return World.RunUntil(() => hp.Amount < hp.MaxAmount, frames);
        }

        // The hero, at the enemy's side and facing it, strikes as his attack animation's "punch" does until it dies.
        static void StrikeDown(GameEntity enemy)
        {
            HealthComponent health = enemy.GetComponent<HealthComponent>();
            for (int i = 0; i < 2000 && health.GetState() != HealthComponent.HEALTH_STATE.STATE_DEATH; i++)
            {
                HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
                Vector3 side = enemy.transform.position + (Hero.transform.position - enemy.transform.position).normalized * (enemy.radius + 0.5f);
                Hero.transform.position = new Vector3(side.x, Hero.transform.position.y, side.z);
                Hero.transform.rotation = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position);
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
            Assert.Equal(HealthComponent.HEALTH_STATE.STATE_DEATH, health.GetState());
        }

        [Fact]
        public void GnarkBossRamsFromAfarFightsInPhasesAndResetsWhenTheHeroLeaves()
        {
            var boss = (GnarkBossEntity)Meet("GnarkBossEntity", "gnark_lair", 18f);
            int exceptions = Engine.exceptionCount;
            Vector3 start = boss.transform.position;
            Assert.True(HeroHurt(900));
            Assert.True(boss.ramCount < boss.config.GetInt("ramCount"));
            Assert.True((boss.transform.position - start).magnitude > 8f);

            // the boss beats the hero: with no target left it heals and gets its rams back
            boss.healthComponent.Decrease(boss.healthComponent.MaxAmount * 0.2f, Hero);
            HeroHealth.Decrease(HeroHealth.MaxAmount, boss);
            Vector3 fallen = Hero.transform.position;
            World.RunUntil(() => (Hero.transform.position - fallen).magnitude > 1f, 1500);
            World.RunUntil(() => false, 30);
            Hero.transform.position = boss.transform.position + new Vector3(35, 0, 0);
            Assert.True(World.RunUntil(() => boss.healthComponent.IsMaxAmount() && boss.ramCount == boss.config.GetInt("ramCount"), 1500));

            StrikeDown(boss);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
