using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Entities.Pets;
using SydaVio.DamageSystem.Components;
using SydaVio.Host;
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
        // Walking, he comes from the landing place's side: the kind loads while he is out of its sight, and he walks up.
        static T Meet<T>(string room, string type, float distance, bool inMech = false, bool walk = false) where T : GameEntity
        {
            World.NewGame();
            if (inMech)
            {
                GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateInSlot("WoodMech_1", 1, true);
                World.RunUntil(() => !GameController.isPaused, 600);
            }
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            // Landing is where the new game put the hero. Its y is zeroed so the direction to it
            // is flat.
            Vector3 middle = new Vector3(at.x, 0, at.y), landing = Hero.transform.position;
            landing.y = 0;
            // When walking, the hero starts 45 m from the room's middle toward the landing place.
            // With middle (100, 0, 100) and landing (100, 0, 0), that is (100, 0, 55).
            Place(walk ? middle + (landing - middle).normalized * 45 : middle);
            T found = null;
            // Matched by name here, not by eType.
            World.RunUntil(() => (found = Object.FindObjectsOfType<T>().FirstOrDefault(e => e.name == type && e.isEnabled)) != null, 300);
            Assert.NotNull(found);
            // When walking, the kind must not see him yet, so it is the walk up that brings him
            // into sight.
            Assert.True(!walk || found.GetSimpleDistance(Hero.gameObject) > found.config.GetFloat("visionRadius"));
            // On the side away from the room's other kinds.
            Vector3 best = Vector3.zero;
            // Starting below any gap, so the first point is always taken.
            float bestGap = -1;
            for (int i = 0; i < 8; i++)
            {
                // Eight points at 45° steps round the kind, each at the given distance.
                Vector3 p = found.transform.position + Quaternion.Euler(0, 45 * i, 0) * new Vector3(distance, 0, 0);
                // The nearest other enabled enemy's distance; 999 when there is none.
                float gap = Object.FindObjectsOfType<EnemyEntity>().Where(e => e != found && e.isEnabled).Select(e => (e.transform.position - p).magnitude).DefaultIfEmpty(999).Min();
                if (gap > bestGap) { bestGap = gap; best = p; }
            }
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            // The walk stops within 1 m of the chosen point.
            if (walk) BaseAndTravelTests.WalkTo(best, 1f);
            else Place(best);
            return found;
        }

        // The other enemies about the hero are taken away, so that what hurts him is the one he met.
        static void LeaveAlone(EnemyEntity kept)
        {
            // Everything within 60 m except the kept one; the list is taken before any is
            // destroyed.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>().Where(e => e != kept && (e.transform.position - Hero.transform.position).magnitude < 60f).ToList())
                EntityFactory.Destroy(other);
        }

        static void Place(Vector3 p)
        {
            // On the ground's height at that point.
            p.y = GameController.instance.worldFacade.GetHeight(p);
            Hero.transform.position = p;
        }

        // The hero's blows as his attack animation's "punch" events strike, until the entity dies.
        static void StrikeUntilDead(EnemyEntity enemy)
        {
            Place(enemy.transform.position + new Vector3(1.5f, 0, 0));
            Hero.transform.rotation = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position);
            // At most 400 blows, one per frame.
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
            // 20 m in front of it, for the distance attack.
            Place(castle.transform.position + castle.transform.forward * 20);
            // Both must hold: he is hurt, and the current weapon is the cannon.
            Assert.True(World.RunUntil(() => HeroHp.Amount < start && weapons.GetCurrent().Name == "castle_cannon", 1200));
            StrikeUntilDead(castle);
        }

        // Turret: the hero who walks up to the outpost, on foot or in his mech, is seen within seconds: its Tower turns to
        // him and its gun's bullets (TurretBullet entities, EnemyBullet) fly and hit him.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TurretTurnsItsTowerToTheHeroAndItsBulletsHitHim(bool inMech)
        {
            var turret = Meet<EnemyEntity>("outpost", "TurretEntity", 10, inMech, true);
            Transform tower = turret.transform.Find("Tower");
            // Left alone only after the meeting, since the walk up needs the turret found first.
            LeaveAlone(turret);
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 300));
            // Within 20° of the line from the turret's centre to the hero.
            Assert.True(Vector3.Angle(tower.forward, Hero.transform.position - turret.transform.position) < 20);
            StrikeUntilDead(turret);
        }

        // Robot scorpion: walks up to the hero (AI_MoveToTargetWithWaypoints) and stings: at its clip's "punch" the sting's
        // hit zone (pool FX_ScorpionSting, a SpellCollider at the Tail bone's offset) strikes him.
        [Fact]
        public void RobotScorpionWalksUpAndItsStingZoneStrikes()
        {
            var scorpion = Meet<EnemyEntity>("outpost", "RobotScorpionEntity", 10);
            // The outpost's turret (30 m off) shoots the hero too: only the scorpion is left, so what hurts him is the sting.
            LeaveAlone(scorpion);
            // The distance before it moves; the scorpion must close at least 4 m of it.
            float start = HeroHp.Amount, distance = scorpion.GetSimpleDistance(Hero.gameObject);
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.True(scorpion.GetSimpleDistance(Hero.gameObject) < distance - 4);
            Assert.Contains(Object.FindObjectsOfType<SpellCollider>(), c => c.name == "FX_ScorpionSting");
            StrikeUntilDead(scorpion);
        }

        // Dave: seeing the hero he plays his Transform clip; at its "transform" event his mech (mechName) is made where he
        // stands, angry at the hero, and Dave leaves; the mech fights.
        [Fact]
        public void DaveCallsHisMechWhichFightsTheHero()
        {
            var dave = Meet<EnemyEntity>("outpost", "DaveEntity", 6);
            // The outpost is a wild room (scattered spiders) with other kinds about: only Dave is left, so what hurts
            // the hero below is his mech.
            LeaveAlone(dave);
            Vector3 at = dave.transform.position;
            EnemyEntity mech = null;
            Assert.True(World.RunUntil(() => (mech = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.name == "DaveMechEntity" && e.isEnabled)) != null, 600));
            // Horizontal distance only, since heights may differ.
            Assert.True(Vector2.Distance(new Vector2(mech.transform.position.x, mech.transform.position.z), new Vector2(at.x, at.z)) < 2, at + " " + mech.transform.position);
            Assert.Same(Hero, mech.GetPriorityEnemy());
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900), HeroHp.Amount + " " + start + " " + mech.transform.position + " " + Hero.transform.position + " " + mech.isDeath + " " + mech.GetActionMachine().GetCurrentAction());
            StrikeUntilDead(mech);
        }

        // Danger zone guard: he looks for no enemies; the hero within the agro distance of his watchtower (room place
        // defend_place_0) or home becomes his target (AI_DangerZone) and is fought.
        [Fact]
        public void DangerZoneGuardFightsTheHeroWithinHisZone()
        {
            var guard = Meet<EnemyEntity>("watch", "DangerZoneGuardEntity", 8);
            Vector3 home = guard.transform.position;
            // 3 m from his home.
            Place(home + new Vector3(3, 0, 0));
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.Same(Hero, guard.GetPriorityEnemy());
            StrikeUntilDead(guard);
        }

        // GalvoNor shooter: from afar he walks up to his rifle's distance, no nearer, and shoots (AI_DistanceAttackSequence).
        [Fact]
        public void GalvoNorShooterKeepsHisDistanceAndShoots()
        {
            var shooter = Meet<EnemyEntity>("watch", "GalvoNorShooterEntity", 15);
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            float distance = shooter.GetSimpleDistance(Hero.gameObject);
            // Neither nearer than 7 m nor farther than 13 m once he has hit.
            Assert.InRange(distance, 7, 13);
            StrikeUntilDead(shooter);
        }

        // The player in his wood mech strikes (attack button): the blow's intent (wood_hand intent_tag) reaches the fighter,
        // who, between his own blows, raises his shield (AI_BlockSequence: block_shield, wood_shieldFx) or springs back
        // (AI_BouncingSequence: his Bouncing clip, strong_attack_invulnerability while it plays).
        static EnemyEntity StruckFighter(string type, out DamageEffectProcessor effects)
        {
            // In the mech, 2 m from the fighter.
            var fighter = Meet<EnemyEntity>("watch", type, 2, true);
            effects = fighter.GetComponent<DamageEffectProcessor>();
            var animator = fighter.GetComponent<Animator>();
            // After one of his own blows, in the pause his attack sequence keeps (minAttackTimeout).
            Assert.True(World.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"), 600));
            Assert.True(World.RunUntil(() => !animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"), 120));
            Hero.transform.rotation = Quaternion.LookRotation(fighter.transform.position - Hero.transform.position);
            // Down, one frame, up: a single click.
            Program.Execute("button 0 down");
            Engine.Step();
            Program.Execute("button 0 up");
            return fighter;
        }

        [Fact]
        public void BlockFighterRaisesHisShieldAgainstTheMechsBlow()
        {
            var fighter = StruckFighter("BlockFighterEntity", out DamageEffectProcessor effects);
            Assert.True(World.RunUntil(() => effects.IsEffectActive("block_shield"), 60));
            Assert.Contains(fighter.GetComponentsInChildren<Transform>(), t => t.name == "wood_shieldFx");
            StrikeUntilDead(fighter);
        }

        [Fact]
        public void BouncingFighterSpringsBackFromTheMechsBlow()
        {
            var fighter = StruckFighter("BouncingFighterEntity", out DamageEffectProcessor effects);
            // The effect and the bouncing clip must hold together, within 60 frames; the effect
            // must then end within 120.
            Assert.True(World.RunUntil(() => effects.IsEffectActive("strong_attack_invulnerability") && fighter.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("bouncing"), 60));
            Assert.True(World.RunUntil(() => !effects.IsEffectActive("strong_attack_invulnerability"), 120));
            StrikeUntilDead(fighter);
        }

        // The outpost's pet, taken along by the hero who comes up to it (PetTests: it follows him then), bites the robot
        // scorpion that comes at him (enemy_N).
        [Fact]
        public void PetTakenAlongBitesTheScorpionThatComesAtTheHero()
        {
            var waiting = Meet<SimplePetEntity>("outpost", "SimplePetEntity", 10);
            World.WalkUpTo(Hero.transform, waiting.transform);
            SimplePetEntity pet = null;
            // The follower is another entity than the waiting one: its GUID is not outpost_pet.
            Assert.True(World.RunUntil(() => (pet = Object.FindObjectsOfType<SimplePetEntity>().FirstOrDefault(e => e.isEnabled && e.GUID != "outpost_pet")) != null, 300));

            var scorpion = Object.FindObjectsOfType<EnemyEntity>().First(e => e.name == "RobotScorpionEntity" && e.isEnabled);
            // 8 m to the scorpion's side, square to the line to the pet. With the pet on +x of the
            // scorpion, the cross with up gives (0, 0, 1), so the hero stands on +z.
            Place(scorpion.transform.position + Vector3.Cross(pet.transform.position - scorpion.transform.position, Vector3.up).normalized * 8);
            HealthComponent scorpionHp = scorpion.healthComponent;
            float start = scorpionHp.Amount;
            // The hero is refilled every frame, so he lives until the pet bites; up to 1800
            // frames.
            Assert.True(World.RunUntil(() => { HeroHp.SetNewAmount(HeroHp.MaxAmount); return scorpionHp.Amount < start; }, 1800));
            Assert.Same(scorpion, pet.GetPriorityEnemy());
        }
    }
}
