using System;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.Nature;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Constructions;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.Services.Craft;
using SydaVio.UI.UISystem.Gadgets;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The player's jobs from a new game with the shipped data, by keys, clicks, pad buttons and frames.
    public class PlayerJobsTests
    {
        /// <summary>
        /// Read afresh on every use, so it follows the player entity after a reload.
        /// </summary>
        static PlayerManager Players { get { return GameController.instance.playerEntity.GetComponent<PlayerManager>(); } }

        /// <summary>
        /// Whatever slot is current. After switching to a mech this is the mech's controller, not
        /// the hero's.
        /// </summary>
        static PlayerController Current { get { return Players.GetSlot().GetComponent<PlayerController>(); } }

        static PlayerController Hero()
        {
            // Waits up to 600 frames for the pause to lift. The controller returned is the one
            // current then, so it stays the hero's after a later switch to a mech.
            World.NewGame();
            World.RunUntil(() => !GameController.isPaused, 600);
            return Current;
        }

        /// <summary>
        /// Counts as idle either with no queued actions or when the controller reports idle.
        /// </summary>
        static bool Idle() { return Current.actionMachine.IsEmpty() || Current.IsIdle(); }

        static bool Spell(int action, string name)
        {
            // The slot must already hold the named spell. A timeout returns false instead of
            // failing here, so callers wrap the call in Assert.True.
            SpellSlot slot = GameController.Service<SpellSystemService>().GetSpellSlot(action);
            Assert.Equal(name, slot.spell);
            return World.RunUntil(() => slot.mode == SpellSlot.SpellMode.Ready, 2000);
        }

        // Walks with the move keys (in the camera's frame) until the hero is within reach of the point.
        static bool WalkTo(Vector3 point, float reach)
        {
            // Starts empty, so the first frame only presses keys.
            string[] held = new string[0];
            bool there = World.RunUntil(() =>
            {
                Vector3 d = point - Current.transform.position;
                // Height is ignored, so a hero on a slope still counts as within reach.
                d.y = 0f;
                if (d.magnitude < reach) return true;
                // Turned by the negative camera angle into the camera's frame, because W moves
                // along the camera's forward.
                Vector3 k = d.RotateAroundY(-CameraEntity.current.angle).normalized;
                // A key is held when its component passes 0.38 of the unit direction. Diagonals
                // hold two: (0.7, 0, 0.7) gives W and D, while (0.2, 0, 0.98) gives only W.
                string[] keys = new[] { k.z > 0.38f ? "W" : null, k.z < -0.38f ? "S" : null, k.x > 0.38f ? "D" : null, k.x < -0.38f ? "A" : null }.Where(x => x != null).ToArray();
                // Only the changes are sent, so a key held over several frames is not pressed
                // again.
                foreach (string key in held.Except(keys)) Program.Execute("key " + key + " up");
                foreach (string key in keys.Except(held)) Program.Execute("key " + key + " down");
                held = keys;
                return false;
            }, 1200);
            // Every key is released even after a timeout, so none stays down for the next steps.
            foreach (string key in held) Program.Execute("key " + key + " up");
            // Ten frames let the hero stop before the caller reads his position.
            Program.Run(10);
            // False if 1200 frames passed without reaching the point.
            return there;
        }

        // A mech crafted at the camp from the wood a new hero carries, and chosen on the wheel (LeftControl, the pointer
        // to the right of the centre, where the wheel holds slot 1).
        internal static CharacterEntity Mech(string name = "WoodMech_1")
        {
            var craft = GameController.Service<CraftService>();
            // The recipe must belong to the camp, the building this craft is meant for.
            Assert.Equal("camp", craft.GetBuildingForRecipe(name));
            Assert.True(craft.Craft(craft.FindRecipe(name)));
            // A crafted mech lands in player slot 1.
            Assert.Equal(name, Players.GetSlot(1).name);

            Program.Execute("key LeftControl down");
            // 0.9 of the width at half height points right of the centre. On 1920 x 1080 that is
            // (1728, 540), where the wheel holds slot 1.
            Program.Execute("mouse " + (Screen.width * 0.9f) + " " + (Screen.height / 2f));
            Program.Execute("key LeftControl up");
            // Moving the pointer back keeps it from aiming anything that runs later.
            Program.Execute("mouse 0 0");
            Assert.True(World.RunUntil(() => !GameController.isPaused && Players.GetCurrentSlotId() == 1, 600));
            // By now the current slot is the mech.
            return Players.GetSlot();
        }

        /// <summary>
        /// The camp nearest the current character. First throws if the scene has no camp.
        /// </summary>
        static CampEntity StartCamp() { return UnityEngine.Object.FindObjectsOfType<CampEntity>().OrderBy(c => Vector3.Distance(c.transform.position, Current.transform.position)).First(); }

        // Q aims the revolver (a click shoots), Mouse1 shoots at once: each shot draws its line and the hero is free after it.
        [Fact]
        public void RevolverShootsWithQAndAClickAndWithTheFireButton()
        {
            var pc = Hero();
            Assert.True(Spell(3, "HeroRevolverShoot"));
            // Taken after the wait for Ready, so only exceptions from the shots below count.
            int exceptions = Engine.exceptionCount;

            Program.Execute("press Q");
            // The aim line shows straight after Q, with no frame run.
            Assert.Contains("spell_line", Program.Tree());
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists("HeroRevolverShoot"), 30));
            Assert.True(World.RunUntil(() => Program.Tree().Contains("shooting_line : Transform, LineRenderer"), 120));
            Assert.True(World.RunUntil(Idle, 300));

            // The second shot waits for the slot to be Ready again after the first one's recharge.
            Assert.True(Spell(3, "HeroRevolverShoot"));
            Program.Execute("button 1 down");
            Program.Execute("button 1 up");
            Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists("HeroRevolverShoot"), 30));
            Assert.True(World.RunUntil(Idle, 300));
            // The slot is still recharging once the hero is idle again.
            Assert.Equal(SpellSlot.SpellMode.Recharge, GameController.Service<SpellSystemService>().GetSpellSlot(3).mode);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // E by the start room's camp: the hero walks up, plays the interaction and the camp window opens.
        [Fact]
        public void InteractKeyByTheCampOpensItsWindow()
        {
            var pc = Hero();
            // Within 3.5 m, where E reaches the camp.
            Assert.True(WalkTo(StartCamp().transform.position, 3.5f));

            Program.Execute("press E");
            Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists("interact"), 30));
            // The window opens before the interact action ends, which the next wait confirms.
            Assert.True(World.RunUntil(() => GameObject.Find("camp-window") != null, 300));
            Assert.True(World.RunUntil(() => !pc.actionMachine.IsActionExists("interact"), 300));
            Assert.Contains("camp-window", Program.Tree());
        }

        // R, the camp spell, away from the base: a camp fire is built in front of the hero.
        [Fact]
        public void CampSpellBuildsACampFire()
        {
            var pc = Hero();
            Assert.True(Spell(2, "HeroCampSpell"));
            int exceptions = Engine.exceptionCount;

            Program.Execute("press R");
            // Five frames are enough for the fire to exist.
            Program.Run(5);

            CampFireEntity fire = UnityEngine.Object.FindObjectOfType<CampFireEntity>();
            Assert.NotNull(fire);
            // The fire stands within 4 m of the hero.
            Assert.True(Vector3.Distance(fire.transform.position, pc.transform.position) < 4f);
            Assert.Contains("CampFireEntity", Program.Tree());
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The wood mech is crafted at the camp from the wood a new hero carries; the wheel (LeftControl, the pointer
        // to the right) switches to it and G leaves it: the hero steps out beside it and stays out.
        [Fact]
        public void MechCraftedAtTheCampIsChosenOnTheWheelAndLeftWithG()
        {
            var pc = Hero();
            CharacterEntity mech = Mech();
            Assert.Equal("WoodMech_1", mech.name);
            Assert.NotNull(mech.GetComponent<MechMakerComponent>());
            Assert.Contains("WoodMech_1 : Transform", Program.Tree());

            Program.Execute("press G");
            Program.Run(30);
            Assert.Equal(0, Players.GetCurrentSlotId());
            // The hero stepped out clear of the mech: centres are at least the two radii apart,
            // less 0.01 of tolerance.
            Assert.True(Vector3.Distance(pc.transform.position, mech.transform.position) >= mech.radius + Players.GetSlot(0).radius - 0.01f);
        }

        // Shift and the attack button in the mech: the strong attack plays its "strongpunch" state and ends.
        [Fact]
        public void StrongAttackInTheMechPlaysAndEnds()
        {
            Hero();
            // This controller is the mech's, and Idle() also reads the mech once it is current.
            var pc = Mech().GetComponent<PlayerController>();
            bool strong = false;

            // Shift is held around the click, since this pairing is what selects the strong
            // attack.
            Program.Execute("key LeftShift down");
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");
            Program.Execute("key LeftShift up");
            // The |= latches a sighting of "strongattack" on any frame, because the action may
            // already be over by the frame the mech turns idle.
            Assert.True(World.RunUntil(() => (strong |= pc.actionMachine.IsActionExists("strongattack")) && Idle(), 300));
            Assert.True(strong);
        }

        // Each mech spell from its key (F, R, Q, Space: actions 1-4): the wood mech's ram and lightning and the iron
        // mech's rage aim first (a click casts), the others start at once, the block holds while Space is held; each
        // runs, ends, and leaves its slot recharging.
        [Theory]
        [InlineData("WoodMech_1", "F RamSpell aim", "R LightingSpell aim", "Q CastEffectsSpell", "Space BlockSpecial")]
        [InlineData("IronMech_1", "F RageSpell aim", "R JumpSpecial")]
        public void EachMechSpellCastsFromItsKeyAndEnds(string mechName, params string[] spells)
        {
            Hero();
            var pc = Mech(mechName).GetComponent<PlayerController>();
            int exceptions = Engine.exceptionCount;
            // Each entry is "key spell", and a third word marks a spell that aims first.
            foreach (string[] w in spells.Select(x => x.Split(' ')))
            {
                string key = w[0], spell = w[1];
                // F, R, Q and Space give actions 1 to 4. An unlisted key gives -1 + 1 = 0.
                int action = Array.IndexOf(new[] { "F", "R", "Q", "Space" }, key) + 1;
                bool aim = w.Length > 2;
                Assert.True(Spell(action, spell));
                // The key stays down through the 200 frames below, so a block spell is held for
                // that long.
                Program.Execute("key " + key + " down");
                if (aim)
                {
                    Program.Execute("button 0 down");
                    Program.Execute("button 0 up");
                }
                Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists(spell), 30), spell);
                Program.Run(200);
                Program.Execute("key " + key + " up");
                // On failure the message lists the actions still queued.
                Assert.True(World.RunUntil(Idle, 600), spell + ": " + string.Join(",", pc.GetActionsString()));
                Assert.Equal(SpellSlot.SpellMode.Recharge, GameController.Service<SpellSystemService>().GetSpellSlot(action).mode);
            }
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The grenade a new hero carries: its gadget key aims (the radius marks show), a click throws it; the throw
        // plays, the grenade flies from the hand and one fewer is left.
        [Fact]
        public void GrenadeGadgetKeyAimsAndAClickThrowsIt()
        {
            var pc = Hero();
            CharacterEntity hero = Players.GetSlot();
            var inventory = GameController.Service<InventoryService>();
            // The gadget bar's saved layout names the item in each slot. Slot 0 is key Alpha1,
            // slot 2 is Alpha3.
            int slot = Array.IndexOf(GameController.Service<UIWindowServices>().GetWindow<UIGadgetWindow>().GetControl<UIGadgetController>().Save(), "grenade");
            int count = inventory.GetItemCount("grenade");
            int exceptions = Engine.exceptionCount;

            Program.Execute("press Alpha" + (slot + 1));
            // Aiming starts on the press itself, with no frame run.
            Assert.True(hero.GetComponent<GrenadeModeVisualizer>().isStart);
            Assert.Contains("distanceTarget", Program.Tree());
            Program.Execute("button 0 down");
            Program.Execute("button 0 up");

            // The throw plays as the "attack" action.
            Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists("attack"), 30));
            Assert.True(World.RunUntil(() => Program.Tree().Contains("grenade_bullet : Transform"), 120));
            Assert.True(World.RunUntil(Idle, 300));
            Assert.Equal(count - 1, inventory.GetItemCount("grenade"));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // The hero dies: he falls dead, part of his pack stays in a corpse where he fell, the death window opens and
        // waits; a keyboard key doesn't leave it, a pad button does: the window closes and the hero gets up, free to act.
        // The mouse moved then is the device in use again.
        [Fact]
        public void DeadHeroComesBackWithAPadButton()
        {
            var pc = Hero();
            CharacterEntity hero = Players.GetSlot();
            HealthComponent health = hero.GetComponent<HealthComponent>();
            // Twice the maximum is more than any health the hero can have left.
            health.Decrease(health.MaxAmount * 2f, null);
            // The Death state is read with no frame run.
            Assert.True(hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
            Assert.True(World.RunUntil(() => GameObject.Find("ui-death-menu") != null, 1500));
            // Part of the pack, coin included, stays in the corpse.
            GameEntity corpse = UnityEngine.Object.FindObjectsOfType<GameEntity>().First(e => e.name == "CorpseEntity");
            Assert.Contains(corpse.GetComponent<CorpseComponent>().corpseGrid.GetItems(), i => i != null && i.Name == "coin" && i.Count > 0);

            // The menu is left to settle before the keyboard key, so a refusal is not down to
            // timing.
            Program.Run(120);
            Program.Execute("press Space");
            Program.Run(30);
            Assert.NotNull(GameObject.Find("ui-death-menu"));
            // Still dead: the keyboard key did not leave the menu.
            Assert.False(hero.isEnabled);

            Program.Execute("pad Action1 down");
            Program.Execute("pad Action1 up");
            // The hero is enabled on the pad press itself, before any frame.
            Assert.True(hero.isEnabled);
            Assert.True(World.RunUntil(() => pc.actionMachine.IsActionExists("wakeup"), 30));
            Assert.True(World.RunUntil(() => GameObject.Find("ui-death-menu") == null && Idle(), 600));
            Assert.False(pc.actionMachine.IsActionExists("death"));
            // The pad press made the gamepad the device in use, and the mouse move below takes it
            // back.
            Assert.True(GameController.instance.inputService.IsGamepad());

            Program.Execute("mouse 100 100");
            Assert.False(GameController.instance.inputService.IsGamepad());
        }

        // The mech the hero drives is destroyed by a spider's bites: the hero is back on foot and free to act, the mech
        // lies dead with its death effect where it fell.
        [Fact]
        public void DestroyedMechLeavesTheHeroOnFootWithItsDeathEffect()
        {
            Hero();
            CharacterEntity mech = Mech();
            // Errors are counted here too, so a death logged as an error fails the test.
            int errors = Engine.errorCount, exceptions = Engine.exceptionCount;

            EnemyEntity spider = UnityEngine.Object.FindObjectsOfType<EnemyEntity>().First(e => e.name == "SpiderEntity");
            var bite = spider.GetComponent<WeaponManager>().GetCurrent();
            // One bite of the spider's current weapon each frame until the mech dies, for at most
            // 3000 frames.
            Assert.True(World.RunUntil(() => { spider.GetComponent<DamageProcessor>().SendDamage(mech, bite.GetDamageBlock(0, false)); return mech.isDeath; }, 3000));

            // Slot 0 is the hero again.
            Assert.Equal(0, Players.GetCurrentSlotId());
            Assert.Contains("FX_MechDeath : Transform", Program.Tree());
            Assert.True(World.RunUntil(Idle, 300));
            Assert.Equal(errors, Engine.errorCount);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
