using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Enemies.Giant;
using SydaVio.Host;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The Giant, the VoidSentinel and the void mech as a new game's valley holds them (README): the hero comes to the
    // room (put there, as a walk brings him), the kind sees him, fights as its code says and dies under his blows.
    public class GiantTests
    {
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHp { get { return Hero.GetComponent<HealthComponent>(); } }

        // A new game; the hero goes to the room and stands at that distance from the first entity of the type there,
        // with the room's other enemies (the wild rooms' spiders) gone.
        static EnemyEntity Meet(string room, string type, float distance)
        {
            World.NewGame();
            // Meet starts its own new game, so each test begins from the valley as generated.
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            // A height of 0 is only a placeholder; Place sets the ground height.
            Place(new Vector3(at.x, 0, at.y));
            EnemyEntity found = null;
            // The wait result is not checked here; the next assert fails with every enemy's name
            // and distance to the hero, to show what was loaded instead.
            World.RunUntil(() => (found = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.name == type && !e.isDeath)) != null, 300);
            Assert.True(found != null, string.Join(";", Object.FindObjectsOfType<EnemyEntity>().Select(e => e.name + (e.transform.position - Hero.transform.position).magnitude)) + " at " + at);
            // Placed along the entity's forward direction, so it faces the hero from that
            // distance.
            Place(found.transform.position + found.transform.forward * distance);
            Assert.True(World.RunUntil(() => found.isEnabled, 300));
            // Run only after the found entity is enabled, so the spiders loaded with the room are
            // gone as well. ToList is needed because entities are destroyed while the query runs.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>().Where(e => e.name == "SpiderEntity").ToList())
                EntityFactory.Destroy(other);
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            return found;
        }

        static void Place(Vector3 p)
        {
            // Stands the point on the terrain, so the hero is neither buried nor floating.
            p.y = GameController.instance.worldFacade.GetHeight(p);
            Hero.transform.position = p;
        }

        // The hero's blow as his attack animation's "punch" strikes, facing the entity from beside it.
        static void Strike(EnemyEntity enemy)
        {
            // He stands 1.5 units from the entity on the side he is already on; y is zeroed to
            // keep that step level.
            Vector3 away = Hero.transform.position - enemy.transform.position;
            away.y = 0;
            Place(enemy.transform.position + away.normalized * 1.5f);
            Hero.transform.rotation = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position);
            // Refilled before every blow so long fights can't kill the hero first.
            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            // Fires the blow the animation would fire, without playing the animation; the step
            // after it applies the hit.
            Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
            Engine.Step();
        }

        static void StrikeUntilDead(EnemyEntity enemy)
        {
            // Capped at 600 blows so an entity that never dies fails the assert instead of looping
            // forever.
            for (int i = 0; i < 600 && !enemy.isDeath; i++) Strike(enemy);
            Assert.True(enemy.isDeath);
        }

        // Giant: three times its size once loaded, it walks up and stamps (AIRM_BossAttackSequence); only its legs (the
        // GiantBossParts) take blows, handing them on, and they are not solid while it strikes ("punch" states). Struck
        // three times in a row it rages (DamageCounterComponent, AI_FlamethrowerSequence) with giant_rage. It turns its head
        // to the hero (EnemyHeadIKController).
        [Fact]
        public void GiantStampsTakesBlowsOnlyOnItsLegsAndRagesWhenStruck()
        {
            var giant = (GiantBossEntity)Meet("giant_ridge", "GiantBossEntity", 12);
            var weapons = giant.GetComponent<WeaponManager>();
            Animator animator = giant.GetComponent<Animator>();
            Collider[] legs = giant.GetComponentsInChildren<GiantBossPart>().Select(p => p.GetComponent<Collider>()).ToArray();
            int exceptions = Engine.exceptionCount;
            Assert.Equal(3f, giant.transform.localScale.x);
            Assert.Equal(2, legs.Length);
            float start = HeroHp.Amount;
            Vector3 from = giant.transform.position;
            Assert.True(World.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"), 1200));
            // One more step after the punch state begins, so the legs' colliders have been
            // switched off before they are checked.
            Engine.Step();
            Assert.All(legs, l => Assert.False(l.enabled));
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 300));
            // More than 3 units from where it stood shows it walked up before stamping.
            Assert.True((giant.transform.position - from).magnitude > 3);
            Assert.Equal("giant_stomp", weapons.GetCurrent().Name);
            Transform head = giant.transform.Find("AlienHead"), ik = giant.transform.Find("target");
            Assert.True(giant.GetComponent<RootMotion.FinalIK.CCDIK>().enabled);
            // The IK target lies within 30 degrees of the direction from its head to the hero.
            Assert.True(Vector3.Angle(ik.position - head.position, Hero.transform.position - head.position) < 30);

            // The giant's body is never attackable; blows land only through its legs.
            Assert.False(giant.IsAttackable(Hero));
            HealthComponent hp = giant.GetComponent<HealthComponent>();
            float before = hp.Amount;
            // Four blows, one more than the three in a row that set off its rage.
            for (int i = 0; i < 4; i++) Strike(giant);
            Assert.True(hp.Amount < before);
            Assert.True(World.RunUntil(() => weapons.GetCurrent().Name == "giant_rage", 600));
            // Read again so the next wait needs fresh damage, from the rage.
            start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 600));
            StrikeUntilDead(giant);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // VoidSentinel: seeing the hero it calls up two spiders at him (AI_SummonSequence at its Summon clip's "summon"),
        // then walks up and claws (AIRM_BossAttackSequence). Only the hero hurts it (a spider can't), on its legs; the
        // hero's companion would aim at the nearest leg (IBoss).
        [Fact]
        public void VoidSentinelCallsUpSpidersClawsAndOnlyTheHeroHurtsIt()
        {
            var sentinel = (SydaVio.Entities.Enemies.Giant.VoidSentinel.VoidSentinelEntity)Meet("void_gate", "VoidSentinelEntity", 8);
            int exceptions = Engine.exceptionCount;
            EnemyEntity[] spiders = null;
            bool summoned = false;
            Animator animator = sentinel.GetComponent<Animator>();
            Assert.True(World.RunUntil(() =>
            {
                // The Summon state may end before two spiders are counted, so any step that saw it
                // is remembered.
                summoned |= animator.GetCurrentAnimatorStateInfo(0).IsName("Summon");
                // Only spiders whose priority enemy is the hero count, and there must be exactly
                // two.
                return (spiders = Object.FindObjectsOfType<EnemyEntity>().Where(e => e.name == "SpiderEntity" && e.isEnabled && e.GetPriorityEnemy() == Hero).ToArray()).Length == 2;
            }, 600));
            Assert.True(summoned);
            Assert.False(sentinel.IsAttackable(spiders[0]));
            Assert.True(sentinel.IsAttackable(Hero));
            Assert.IsType<GiantBossPart>(sentinel.GetParrentTarget(Hero));
            // The spiders are removed so that only the sentinel's claw can cause the next loss of
            // health.
            foreach (var spider in spiders) EntityFactory.Destroy(spider);

            HeroHp.SetNewAmount(HeroHp.MaxAmount);
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            Assert.Equal("void_claw", sentinel.GetComponent<WeaponManager>().GetCurrent().Name);
            StrikeUntilDead(sentinel);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The void mech fights the hero as Dave's mech does; struck down, Dave comes out where it fell (VoidMechComponent),
        // no enemy now: talked to, his control script (storyline_giver.gds) gives his storyline's quest, to slay the
        // VoidSentinel, which its death completes.
        [Fact]
        public void TheVoidMechsDeathFreesDaveWhoGivesTheSentinelsQuest()
        {
            var mech = Meet("void_gate", "VoidIronMechEntity", 4);
            var quests = GameController.Service<SydaVio.QuestSystem.QuestSystem>();
            int exceptions = Engine.exceptionCount;
            float start = HeroHp.Amount;
            Assert.True(World.RunUntil(() => HeroHp.Amount < start, 900));
            StrikeUntilDead(mech);
            // Kept at the moment of death to compare with where Dave appears.
            Vector3 fell = mech.transform.position;
            EnemyEntity dave = null;
            Assert.True(World.RunUntil(() => (dave = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.GUID == "Q119_the_dave_3" && e.isEnabled)) != null, 300));
            // Compared on the ground plane only: within 2 units of where the mech fell.
            Assert.True(Vector2.Distance(new Vector2(dave.transform.position.x, dave.transform.position.z), new Vector2(fell.x, fell.z)) < 2);
            Assert.False(dave.IsAttackable(Hero));

            World.WalkUpTo(Hero.transform, dave.transform);
            // Counted before the talk, so the new quest shows as exactly one more.
            int count = quests.GetQuests().Count;
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameController.Service<SydaVio.DialogueSystem.DialoguesService>().enabled, 60));
            Program.Click("UI/Canvas/ui-dialogues/answers/answer1");
            Assert.True(World.RunUntil(() => quests.GetQuests().Count == count + 1, 300));
            var quest = quests.GetQuests().Last();
            Assert.Equal("The void sentinel", quest.GetHeader());
            EnemyEntity sentinel = null;
            // Twenty units along z from where the mech fell, to load the sentinel.
            Place(mech.transform.position + new Vector3(0, 0, 20));
            Assert.True(World.RunUntil(() => (sentinel = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.name == "VoidSentinelEntity" && e.isEnabled)) != null, 300));
            StrikeUntilDead(sentinel);
            Assert.True(World.RunUntil(() => quest.IsRewarded(), 600));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
