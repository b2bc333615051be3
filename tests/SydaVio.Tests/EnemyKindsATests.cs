using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Host;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The kinds of the custom AI folders, met where the valley's rooms hold them (the README names the rooms): the hero
    // comes to the room (the test puts him there, as walking would), the kind sees him, fights with its own nodes, and
    // dies under his blows.
    public class EnemyKindsATests
    {
        /// <summary>
        /// Read on each use, since the current character changes when a mech slot is taken.
        /// </summary>
        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }
        static HealthComponent HeroHealth { get { return Hero.GetComponent<HealthComponent>(); } }

        // A new game; the hero walks into the room and stops at the given distance from the first of the kind there.
        internal static EnemyEntity Meet(string type, string room, float distance)
        {
            World.NewGame();
            Vector2 at = GameController.instance.worldFacade.roomDistribution.GetRoomPoints().First(p => p.m_Room.GetName() == room).GetPosition();
            // Only x and z are set; the Vector2's y is the world's z, and the hero keeps his
            // height.
            Hero.transform.position = new Vector3(at.x, Hero.transform.position.y, at.y);
            EnemyEntity enemy = null;
            // The wait's result is not checked. If no enabled enemy of the kind shows in 300
            // frames, the First below throws and the test fails there.
            World.RunUntil(() => (enemy = Object.FindObjectsOfType<EnemyEntity>().FirstOrDefault(e => e.eType == type && e.isEnabled)) != null, 300);
            enemy = enemy ?? Object.FindObjectsOfType<EnemyEntity>().First(e => e.eType == type && e.isEnabled);
            // In front of the enemy along its facing, at the given distance.
            Hero.transform.position = enemy.transform.position + enemy.transform.forward * distance;
            // Full health, so the first hurt check starts from the maximum.
            HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
            return enemy;
        }

        /// <summary>
        /// Refills the hero, then tells whether he lost any health within the given frames.
        /// </summary>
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
            // One blow per frame, at most 2000; the assert below fails if the enemy still lives.
            for (int i = 0; i < 2000 && health.GetState() != HealthComponent.HEALTH_STATE.STATE_DEATH; i++)
            {
                // Refilled every round, so the enemy cannot kill the hero while he strikes.
                HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
                // At the enemy's edge on the hero's side, radius plus 0.5 m out: with radius 1,
                // 1.5 m from its centre. If both stand at the same point, the zero vector
                // normalizes to zero and the hero lands on the enemy's centre.
                Vector3 side = enemy.transform.position + (Hero.transform.position - enemy.transform.position).normalized * (enemy.radius + 0.5f);
                Hero.transform.position = new Vector3(side.x, Hero.transform.position.y, side.z);
                // Turned to the enemy, so the blow goes toward it.
                Hero.transform.rotation = Quaternion.LookRotation(enemy.transform.position - Hero.transform.position);
                Hero.GetComponent<WeaponManager>().GetCurrent().OnAnimationAttack(0);
                Engine.Step();
            }
            Assert.Equal(HealthComponent.HEALTH_STATE.STATE_DEATH, health.GetState());
        }

        // The state names the enemy's animator runs through while the frames go.
        static System.Collections.Generic.List<string> States(GameEntity enemy, System.Func<bool> done, int frames)
        {
            var states = new System.Collections.Generic.List<string>();
            Animator animator = enemy.GetComponent<Animator>();
            // Only these names are recorded; any other state never shows in the result.
            string[] known = { "Attack", "Kick", "Stomp", "Excavator_Punch_2_Prepare", "Excavator_Special_Prepare", "Stamp", "Toxic", "Smoke",
                "PrepareRun", "Interesting", "SpellJump", "Cast", "ProtectSpell", "Throw", "Run" };
            World.RunUntil(() =>
            {
                // Layer 0 only. Each name is added once, in the order first seen.
                foreach (string k in known) if (animator.GetCurrentAnimatorStateInfo(0).IsName(k) && !states.Contains(k)) states.Add(k);
                // Done is checked after the recording, so the last frame's state is counted.
                return done();
            }, frames);
            return states;
        }

        [Fact]
        public void GnarkBossRamsFromAfarFightsInPhasesAndResetsWhenTheHeroLeaves()
        {
            var boss = (GnarkBossEntity)Meet("GnarkBossEntity", "gnark_lair", 18f);
            int exceptions = Engine.exceptionCount;
            Vector3 start = boss.transform.position;
            // The hurt must come with a ram used (fewer left than the config's count) and a run of
            // more than 8 m.
            Assert.True(HeroHurt(900));
            Assert.True(boss.ramCount < boss.config.GetInt("ramCount"));
            Assert.True((boss.transform.position - start).magnitude > 8f);

            // the boss beats the hero: with no target left it heals and gets its rams back
            boss.healthComponent.Decrease(boss.healthComponent.MaxAmount * 0.2f, Hero);
            // Decreased by the hero's full maximum, so he falls.
            HeroHealth.Decrease(HeroHealth.MaxAmount, boss);
            Vector3 fallen = Hero.transform.position;
            // Waits until the hero is moved more than 1 m from where he fell, up to 1500 frames.
            World.RunUntil(() => (Hero.transform.position - fallen).magnitude > 1f, 1500);
            World.RunUntil(() => false, 30);
            // 35 m off on x, taken here as out of the boss's reach.
            Hero.transform.position = boss.transform.position + new Vector3(35, 0, 0);
            Assert.True(World.RunUntil(() => boss.healthComponent.IsMaxAmount() && boss.ramCount == boss.config.GetInt("ramCount"), 1500));

            StrikeDown(boss);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    

        // Out of its reach the Excavator turns and shoots (its distance attack); in front of it, its punch and kicks; under
        // half its health it bombards the ground around it (change of phase).
        [Fact]
        public void ExcavatorShootsFromAfarStrikesUpCloseAndBombardsWhenHurt()
        {
            var excavator = Meet("ExcavatorEntity", "machines", 10f);
            int exceptions = Engine.exceptionCount;
            Assert.True(HeroHurt(900));
            // Done never holds, so all 60 frames are watched.
            Assert.Contains("Excavator_Punch_2_Prepare", States(excavator, () => false, 60));
            Hero.transform.position = excavator.transform.position + excavator.transform.forward * 3f;
            Assert.True(HeroHurt(900));
            // From full health, 0.6 of the maximum off leaves 40%, under half.
            excavator.healthComponent.Decrease(excavator.healthComponent.MaxAmount * 0.6f, Hero);
            Assert.Contains("Excavator_Special_Prepare", States(excavator, () => false, 900));
            StrikeDown(excavator);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The Iglocin turns on the spot to strike with its paws (AI_IglocinSimpleAttackNode); no one can take it as a
        // target (its legs are its parts), but the hero's blows hurt it.
        [Fact]
        public void IglocinTurnsAndStrikesWithItsPaws()
        {
            var iglocin = Meet("IglocinEntity", "nest", 6.5f);
            int exceptions = Engine.exceptionCount;
            Assert.True(HeroHurt(900));
            Assert.False(iglocin.IsTargetable(Hero));
            StrikeDown(iglocin);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // In his mech the hero swings at the ninja: his attack's intent sends it into smoke, and it comes out behind him.
        [Theory]
        [InlineData("NinjaEntity")]
        [InlineData("RedMaskEntity")]
        public void NinjaVanishesInSmokeWhenTheHeroStrikesAndComesOutElsewhere(string type)
        {
            var ninja = Meet(type, "retkin_camp", 6f);
            var players = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            players.CreateInSlot("WoodMech_1", 1, true);
            // Waits while the game is paused for the new mech, up to 600 frames.
            World.RunUntil(() => !GameController.isPaused, 600);
            CharacterEntity mech = players.GetSlot();
            int exceptions = Engine.exceptionCount;
            mech.transform.position = ninja.transform.position + ninja.transform.forward * 1.5f;
            // The blow is made only once the ninja has a target.
            Assert.True(World.RunUntil(() => ninja.GetPriorityEnemy() != null, 900));
            mech.transform.rotation = Quaternion.LookRotation(ninja.transform.position - mech.transform.position);
            Vector3 before = ninja.transform.position;
            // Down, one frame, up: a single click.
            Program.Execute("button 0 down");
            Engine.Step();
            Program.Execute("button 0 up");
            var states = States(ninja, () => (ninja.transform.position - before).magnitude > 2f, 600);
            Assert.Contains("Smoke", states);
            Assert.True((ninja.transform.position - before).magnitude > 2f);
            // Back to the hero's slot before the mech is removed, so the strikes below are the
            // hero's.
            players.ChangeSlot(0);
            players.Remove(mech);
            StrikeDown(ninja);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The Horner readies itself (PrepareRun) and rams: the collision hurts (EnemyRamComponent); its fast stop
        // (RunStopFast) ends and it rams again.
        [Fact]
        public void HornerRamsTheHero()
        {
            var horner = Meet("HornerEntity", "meadow", 10f);
            int exceptions = Engine.exceptionCount;
            // Two rounds, so the second ram proves it rams again after its stop.
            for (int ram = 0; ram < 2; ram++)
            {
                // Refilled each round, so each round's hurt is a new one.
                HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
                var states = States(horner, () => HeroHealth.Amount < HeroHealth.MaxAmount, 900);
                Assert.Contains("PrepareRun", states);
                Assert.True(HeroHealth.Amount < HeroHealth.MaxAmount);
            }
            StrikeDown(horner);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The rabbit comes up to look at the hero (AI_RabbitInterested) once he has stood still long enough not to scare it
        // (the hero's terribleStopTime), and does him no harm.
        [Fact]
        public void RabbitComesToLookAtTheHero()
        {
            var rabbit = Meet("RabbitEntity", "meadow", 8f);
            // The meadow is a wild room, where a scattered spider may lie near: only rabbits are left about, so the
            // hero's full health proves the rabbit's look does not hurt him.
            foreach (var other in Object.FindObjectsOfType<EnemyEntity>().Where(e => e.eType != "RabbitEntity" && e.GetSimpleDistance(Hero.gameObject) < 40f).ToList())
                EntityFactory.Destroy(other);
            int exceptions = Engine.exceptionCount;
            HeroHealth.SetNewAmount(HeroHealth.MaxAmount);
            // Up to 2400 frames, for the hero to stand still long enough.
            var states = States(rabbit, () => rabbit.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Interesting"), 2400);
            Assert.Contains("Interesting", states);
            Assert.True(rabbit.GetSimpleDistance(Hero.gameObject) < 4f);
            Assert.Equal(HeroHealth.MaxAmount, HeroHealth.Amount);
            StrikeDown(rabbit);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The rusty mech jumps at the hero from afar (AI_IronJump) and fights on with its fists.
        [Fact]
        public void RustyMechJumpsAtTheHero()
        {
            var mech = Meet("RustyMechEntity", "machines", 9f);
            int exceptions = Engine.exceptionCount;
            Vector3 start = mech.transform.position;
            var states = States(mech, () => HeroHealth.Amount < HeroHealth.MaxAmount, 900);
            Assert.Contains("SpellJump", states);
            // More than 4 m covered proves the jump.
            Assert.True((mech.transform.position - start).magnitude > 4f);
            StrikeDown(mech);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The Stomper casts its bombs at the hero, each with its glow and its blast (FX_PointGlowBlue,
        // FX_PointExplosionBlue); hurt, it casts its protecting spell (a health buffer).
        [Fact]
        public void StomperBombsTheHeroAndShieldsItselfWhenHurt()
        {
            var stomper = Meet("StomperEntity", "machines", 8f);
            // The errors count too: the bombs' effects must log none.
            int exceptions = Engine.exceptionCount, errors = Engine.errorCount;
            var states = States(stomper, () => HeroHealth.Amount < HeroHealth.MaxAmount, 900);
            Assert.Contains("Cast", states);
            Assert.True(HeroHealth.Amount < HeroHealth.MaxAmount);
            Assert.Equal(errors, Engine.errorCount);
            // 30% of its health off.
            stomper.healthComponent.Decrease(stomper.healthComponent.MaxAmount * 0.3f, Hero);
            Assert.Contains("ProtectSpell", States(stomper, () => stomper.healthComponent.BafHealth, 900));
            Assert.True(stomper.healthComponent.BafHealth);
            StrikeDown(stomper);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The mace-man throws his molotov from afar (AIRM_MolotovAttack) and closes in with the mace: near, he swings it.
        [Fact]
        public void RetkinMaceThrowsAMolotovFromAfar()
        {
            var retkin = Meet("RetkinMaceEntity", "retkin_camp", 8f);
            int exceptions = Engine.exceptionCount;
            var states = States(retkin, () => HeroHealth.Amount < HeroHealth.MaxAmount, 900);
            Assert.Contains("Throw", states);
            Assert.True(HeroHealth.Amount < HeroHealth.MaxAmount);
            Assert.Contains("Attack", States(retkin, () => retkin.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Attack"), 900));
            // The close blow is the mace's.
            Assert.Equal("retkin_mace", retkin.GetComponent<WeaponManager>().GetCurrent().Name);
            StrikeDown(retkin);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
