/*
 * Drives a fresh game through scripted input commands (key, press, button) and checks how the hero
 * answers: walking with a held key, casting from a spell slot, opening a chest in reach, ignoring
 * a key while a window holds the input, and striking from a mech. Every test begins with Hero,
 * which starts a new game and waits for it to be unpaused. ToAClearSpot and ChestBefore set up the
 * interaction tests. Entities a test spawns are destroyed in finally blocks, and the mech test
 * also switches back to slot 0.
 */
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Host;
using SydaVio.Main.Services;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    // The hero driven by keys (Profile/controls.ini) through PlayerController, InputService and the action machine.
    public class PlayerControlTests
    {
        static PlayerController Hero()
        {
            World.NewGame();
            World.RunUntil(() => !GameController.isPaused, 600); // the camera's load animation pauses the game first
            return GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>();
        }

        static bool InventoryOpen() { return GameObject.Find("inventory-window") != null; }

        // The hero moved to a spot of his room with nothing else to interact with in reach (the crowded start room holds
        // a trader, a shrine, a storage..., which E would pick before a chest behind them).
        static void ToAClearSpot(PlayerController pc)
        {
            var rooms = GameController.instance.worldFacade.roomDistribution;
            Vector3 start = pc.transform.position;
            // Searches outward in rings, from radius 0 to 60 in steps of 3 and angles 0 to 330 in
            // steps of 30, so the first candidate is the start point itself. If no ring qualifies,
            // the hero is left where he was.
            for (int r = 0; r <= 60; r += 3)
                for (int a = 0; a < 360; a += 30)
                {
                    // For example, r = 3 and a = 30 gives a point 3 units along world forward,
                    // turned 30 degrees about the vertical axis.
                    Vector3 p = start + (Vector3.forward * r).RotateAroundY(a);
                    p.y = GameController.instance.worldFacade.GetHeight(p);
                    // Skips points outside every room and points with any other interactable or
                    // takeable entity within 8 units.
                    if (rooms.GetRoom(p.x, p.z) == null || System.Linq.Enumerable.Any(SydaVio.Helpers.RaycastHelper.GetEntitiesInRadius(p, 8f),
                            x => x != pc.Entity && (SydaVio.Helpers.InteractionHelper.IsInteractable(x) || SydaVio.Helpers.InteractionHelper.IsTakeable(x)))) continue;
                    pc.transform.position = p;
                    // Moves the streaming target along with the transform, then runs 10 frames so
                    // the world settles at the new spot.
                    GameController.instance.streamController.TeleportTargetTransform(GameController.instance.playerEntity.transform, p.x, p.y, p.z);
                    Program.Run(10);
                    return;
                }
        }

        static GameEntity ChestBefore(PlayerController pc)
        {
            // Placed 2 units along the hero's facing, inside his reach; the 10 frames let it come
            // into the world before the caller checks for it.
            var chest = (GameEntity)EntityFactory.CreateInWorld("Chest", pc.transform.position + pc.transform.forward * 2f, null, true);
            Program.Run(10);
            return chest;
        }

        [Fact]
        public void HeldMoveKeyWalksTheHeroForwardAndReleaseStopsHim()
        {
            var pc = Hero();
            Vector3 start = pc.transform.position;

            Program.Execute("key W down");
            // Holds W for 30 frames. After release, 5 frames let the hero stop, and 20 more show
            // he no longer drifts.
            Program.Run(30);
            Vector3 walked = pc.transform.position - start;
            Assert.True(pc.IsMoving());
            Program.Execute("key W up");
            Program.Run(5);
            Vector3 stopped = pc.transform.position;
            Program.Run(20);

            // W walks in the camera's frame, so forward is world forward turned by the camera
            // angle.
            Vector3 forward = Vector3.forward.RotateAroundY(CameraEntity.current.angle);
            // Only the horizontal part of the walk is projected, since terrain height changes y.
            // The hero must have gone more than 1 unit forward.
            Assert.True(Vector3.Dot(new Vector3(walked.x, 0f, walked.z), forward) > 1f, "walked " + walked);
            Assert.True(Vector3.Distance(stopped, pc.transform.position) < 0.01f);
            Assert.False(pc.actionMachine.IsActionExists("move"));
        }

        [Fact]
        public void SpellKeyCastsTheAdrenalineOfItsSlot()
        {
            var pc = Hero();
            var slot = GameController.Service<SpellSystemService>().GetSpellSlot(1);
            Assert.Equal("HeroAdrenaline", slot.spell);
            // Waits out any recharge; pressing while the slot is not Ready would not cast.
            World.RunUntil(() => slot.mode == SpellSlot.SpellMode.Ready, 2000);

            Program.Execute("press F");

            // These checks come straight after the press with no frames run, so the cast must take
            // effect within the press itself.
            Assert.True(pc.GetComponent<DamageEffectProcessor>().IsEffectActive("adrenaline"));
            Assert.Equal(SpellSlot.SpellMode.Recharge, slot.mode);
        }

        [Fact]
        public void InteractKeyOpensTheChestInReach()
        {
            var pc = Hero();
            ToAClearSpot(pc);
            var chest = ChestBefore(pc);
            try
            {
                // Precondition: the hero must already list the chest among the things around him,
                // or E could pick nothing.
                Assert.Contains(chest, pc.interactiveThingsAround);
                Program.Execute("press E");
                World.RunUntil(InventoryOpen, 120);

                Assert.Contains("Chest", Program.Texts());
                Assert.Equal("herowindow", GameController.instance.inputService.currentLayer);
            }
            finally
            {
                if (InventoryOpen()) Program.Execute("press I");
                EntityFactory.Destroy(chest, true);
            }
        }

        [Fact]
        public void KeyPressedWhileAWindowHoldsTheInputDoesNotReachTheHero()
        {
            var pc = Hero();
            var chest = ChestBefore(pc);
            try
            {
                Program.Execute("press I");
                Assert.True(InventoryOpen());
                Assert.DoesNotContain("Chest", Program.Texts());

                Program.Execute("press E");
                Program.Run(30);

                Assert.False(pc.actionMachine.IsActionExists("interact"));
                Assert.DoesNotContain("Chest", Program.Texts());
                Program.Execute("press I");
                Assert.False(InventoryOpen());
            }
            finally
            {
                EntityFactory.Destroy(chest, true);
            }
        }

        // In his wood mech (the hero on foot can't strike) the player presses the attack button: the attack action runs
        // and the punch lands on the spider in front of the mech.
        [Fact]
        public void AttackButtonInTheMechStrikesTheSpiderInReach()
        {
            Hero();
            var players = GameController.instance.playerEntity.GetComponent<PlayerManager>();
            players.CreateInSlot("WoodMech_1", 1, true);
            // Waits again for the game to be unpaused before reading the current slot, which must
            // now be the mech.
            World.RunUntil(() => !GameController.isPaused, 600);
            CharacterEntity mech = players.GetSlot();
            var pc = mech.GetComponent<PlayerController>();
            var spider = (EnemyEntity)EntityFactory.CreateInWorld("SpiderEntity", mech.transform.position + mech.transform.forward * 2f, null, true);
            try
            {
                // The spider must be enabled before its health is read, or the baseline could be
                // wrong.
                Assert.True(World.RunUntil(() => spider.isEnabled, 120));
                HealthComponent hp = spider.healthComponent;
                float start = hp.Amount;
                int exceptions = Engine.exceptionCount;
                bool attacked = false;

                Program.Execute("button 0 down");
                // Exactly one engine step between down and up makes the click last one frame.
                Engine.Step();
                Program.Execute("button 0 up");
                // attacked latches with |=, because the attack action can end before the health
                // drop is seen. The run only succeeds once both have happened.
                bool struck = World.RunUntil(() => (attacked |= pc.actionMachine.IsActionExists("attack")) && hp.Amount < start, 120);

                Assert.Equal("WoodMech_1", mech.name);
                Assert.True(attacked);
                Assert.True(struck, "spider health " + hp.Amount + " of " + start);
                Assert.Equal(exceptions, Engine.exceptionCount);
            }
            finally
            {
                EntityFactory.Destroy(spider);
                // Switches back to the hero's slot 0 before the mech is removed from its slot.
                players.ChangeSlot(0);
                players.Remove(mech);
            }
        }
    }
}
