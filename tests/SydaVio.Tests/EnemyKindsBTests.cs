using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The enemiesB kinds as a new game's valley holds them: the hero goes to the room that holds one (as a walk there
    // brings him), the kind loads with its chunk, sees him and fights with its own nodes, and dies under his blows.
    public class EnemyKindsBTests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHp { get { return Hero.GetComponent<HealthComponent>(); } }

        // A new game; the hero goes to the room, then stands at that distance from the first entity of the type there.
        static T Meet<T>(string room, string type, float distance) where T : GameEntity
        {
            World.NewGame();
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            Place(new Vector3(at.x, 0, at.y));
            T found = null;
            World.RunUntil(() => (found = Object.FindObjectsOfType<T>().FirstOrDefault(e => e.name == type && e.isEnabled)) != null, 300);
            Assert.NotNull(found);
            Place(found.transform.position + new Vector3(distance, 0, 0));
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            return found;
        }

        static void Place(Vector3 p)
        {
            p.y = GameController.instance.worldFacade.GetHeight(p);
            Hero.transform.position = p;
        }

        // The hero's blows as his attack animation's "punch" events strike, until the entity dies.
        static void StrikeUntilDead(EnemyEntity enemy)
        {
            Place(enemy.transform.position + new Vector3(1.5f, 0, 0));
            Hero.transform.rotation = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position);
            for (int i = 0; i < 400 && !enemy.isDeath; i++)
            {
                HeroHp.SetNewAmount(HeroHp.MaxAmount);
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
            Assert.True(enemy.isDeath);
        }

        // Castle: near, it turns to the hero and stamps with its weapon and anotherWeapon (AI_CastleSimpleAttackNode); then
        // from afar it shells his place (AI_CastleDistanceAttackNode: projector marks, explosions at its Shoot clip's
        // right/middle/left_punch events). It turns only in the stamp; the animations' root motion is not there.
        [Fact]
        public void CastleStampsNearShellsFromAfarAndFalls()
        {
            var castle = Meet<EnemyEntity>("fortress", "CastleEntity", 6);
            var weapons = castle.GetComponent<WeaponManager>();
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.Same(Hero, castle.GetPriorityEnemy());
            Assert.Equal("castle_stomp", weapons.GetCurrent().Name);

            HeroHp.SetNewAmount(start);
            Place(castle.transform.position + castle.transform.forward * 20);
            Assert.True(World.RunUntil(() => HeroHp.Amount < start && weapons.GetCurrent().Name == "castle_cannon", 1200));
            StrikeUntilDead(castle);
        }

        // Turret: its Tower turns to the hero and its gun's bullets (TurretBullet entities, EnemyBullet) fly and hit him.
        [Fact]
        public void TurretTurnsItsTowerToTheHeroAndItsBulletsHitHim()
        {
            var turret = Meet<EnemyEntity>("outpost", "TurretEntity", 10);
            Transform tower = turret.transform.Find("Tower");
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => Object.FindObjectsOfType<EnemyBullet>().Any(b => b.isStarted), 600));
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 300));
            Assert.True(Vector3.Angle(tower.forward, Hero.transform.position - turret.transform.position) < 20);
            StrikeUntilDead(turret);
        }

        // Robot scorpion: walks up to the hero (AI_MoveToTargetWithWaypoints) and stings: at its clip's "punch" the sting's
        // hit zone (pool FX_ScorpionSting, a SpellCollider at the Tail bone's offset) strikes him.
        [Fact]
        public void RobotScorpionWalksUpAndItsStingZoneStrikes()
        {
            var scorpion = Meet<EnemyEntity>("outpost", "RobotScorpionEntity", 12);
            float start = HeroHp.Amount, distance = scorpion.GetSimpleDistance(Hero.gameObject);
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.True(scorpion.GetSimpleDistance(Hero.gameObject) < distance - 5);
            Assert.Contains(Object.FindObjectsOfType<SpellCollider>(), c => c.name == "FX_ScorpionSting");
            StrikeUntilDead(scorpion);
        }

        // Dave: seeing the hero he plays his Transform clip; at its "transform" event his mech (mechName) is made where he
        // stands, angry at the hero, and Dave leaves; the mech fights.
        [Fact]
        public void DaveCallsHisMechWhichFightsTheHero()
        {
            var dave = Meet<EnemyEntity>("outpost", "DaveEntity", 6);
            Vector3 at = dave.transform.position;
            EnemyEntity mech = null;
            Assert.True(World.RunUntil(() => (mech = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.name == "DaveMechEntity" && e.isEnabled)) != null, 600));
            Assert.True(Vector2.Distance(new Vector2(mech.transform.position.x, mech.transform.position.z), new Vector2(at.x, at.z)) < 2, at + " " + mech.transform.position);
            Assert.Same(Hero, mech.GetPriorityEnemy());
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900), HeroHp.Amount + " " + start + " " + mech.transform.position + " " + Hero.transform.position + " " + mech.isDeath + " " + mech.GetActionMachine().GetCurrentAction());
            StrikeUntilDead(mech);
        }
    }
}
