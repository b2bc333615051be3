using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Constructions;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    // The tutorial (TutorialService, gds/scripts/tutorial/tutorial_script.gds) in the world the start room's portal
    // registers as "tutorial", played with keys, clicks and frames from its first text to its last.
    public class TutorialTests
    {
        /// <summary>
        /// Path prefix under which the tutorial panel's buttons lie; both next-button and Continue
        /// are clicked through it.
        /// </summary>
        const string Panel = "UI/Canvas/tutorial-panel/";

        static PlayerManager Players { get { return GameController.instance.playerEntity.GetComponent<PlayerManager>(); } }

        static Transform Current { get { return Players.GetSlot().transform; } }

        static UITutorialTextInfo Info { get { return GameController.Service<UIWindowServices>().GetWindow<UITutorialTextInfo>(); } }

        // Walks with the move keys (in the camera's frame) until the current character is within reach of the point, or a
        // tutorial text comes up.
        static bool Walk(Vector3 point, float reach, int frames = 3000)
        {
            int frame = 0, sidestep = 0;
            Vector3 last = Current.position;
            World.RunUntil(() =>
            {
                Vector3 d = point - Current.position;
                d.y = 0f;
                // Every 60 frames the position is compared with the one 60 frames before. Less
                // than 0.5 m of travel counts as stuck.
                if (++frame % 60 == 0)
                {
                    // Stuck on something: a step aside.
                    if (Vector3.Distance(last, Current.position) < 0.5f) sidestep = 40;
                    last = Current.position;
                }
                // For 40 frames after a stuck check the heading is turned 90° in the ground plane.
                // For example, d = (1, 0, 0) becomes (0, 0, -1).
                if (sidestep-- > 0) d = new Vector3(d.z, 0f, -d.x);
                // The keys move relative to the camera, so the wanted heading is turned into the
                // camera's frame before keys are chosen.
                Vector3 k = d.RotateAroundY(-CameraEntity.current.angle).normalized;
                // A shown text also counts as arrival, so every key is let go while the game
                // pauses under it.
                bool far = Vector3.Scale(point - Current.position, new Vector3(1f, 0f, 1f)).magnitude >= reach && !Info.gameObject.activeSelf;
                // 0.38 is about sin 22.5°. Each key combination, diagonals included, therefore
                // covers a 45° sector of headings.
                Input.SetKey(KeyCode.W, far && k.z > 0.38f);
                Input.SetKey(KeyCode.S, far && k.z < -0.38f);
                Input.SetKey(KeyCode.D, far && k.x > 0.38f);
                Input.SetKey(KeyCode.A, far && k.x < -0.38f);
                return !far;
            }, frames);
            // Keys are released even when the frame limit ran out, so no key stays held into the
            // next step.
            foreach (KeyCode k in new[] { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D }) Input.SetKey(k, false);
            Program.Run(10);
            Vector3 left = point - Current.position;
            left.y = 0f;
            // Half a metre beyond reach is allowed, because the character still drifts a little
            // after the keys go up.
            return left.magnitude < reach + 0.5f;
        }

        static void WalkTo(Vector3 point, float reach)
        {
            Assert.True(Walk(point, reach), "stopped " + Vector3.Distance(point, Current.position) + " m from " + point);
        }

        static void MouseOver(Vector3 world)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(world);
            // Invariant culture keeps '.' as the decimal mark in the command in every locale.
            Program.Execute("mouse " + s.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + s.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // The tutorial's next text comes up (the game pauses under it), reads as given, and its next button closes it.
        static void Step(string text, int frames = 1500)
        {
            Assert.True(World.RunUntil(() => Info.gameObject.activeSelf, frames), "no text came: " + text);
            Assert.Equal(text, Info.text.text);
            Assert.True(GameController.isPaused);
            Program.Click(Panel + "next-button");
            Assert.True(World.RunUntil(() => !Info.gameObject.activeSelf && !GameController.isPaused, 300));
        }

        // Fights the nearest spiders (on foot the right mouse button fires the revolver, in a mech the left one punches)
        // until a tutorial text comes up.
        static void FightUntilAText(bool inMech)
        {
            for (int i = 0; i < 300 && !Info.gameObject.activeSelf; i++)
            {
                // First throws when no living, active spider is left.
                EnemyEntity spider = Object.FindObjectsOfType<EnemyEntity>().Where(e => e.name == "SpiderEntity" && !e.isDeath && e.gameObject.activeInHierarchy)
                    .OrderBy(e => Vector3.Distance(e.transform.position, Current.position)).First();
                // A spider not reached within 200 frames is skipped; the next pass picks the
                // nearest one again.
                if (!Walk(spider.transform.position, inMech ? 1.8f : 6f, 200)) continue;
                // Facing is set flat, with y dropped, so the hero turns only about the vertical
                // axis.
                Current.rotation = Quaternion.LookRotation(Vector3.Scale(spider.transform.position - Current.position, new Vector3(1f, 0f, 1f)));
                MouseOver(spider.transform.position);
                string button = inMech ? "button 0" : "button 1";
                Program.Execute(button + " down");
                // One frame passes between down and up so the press is seen for at least a frame.
                Engine.Step();
                Program.Execute(button + " up");
                World.RunUntil(() => Info.gameObject.activeSelf, 40);
            }
        }


        // Through the portal: the welcome; a spider shot; the wood the hero carries sends him to the camp; at the camp he
        // crafts the wooden mech, chooses it on the wheel, punches the spider that comes by the shrine (his rage rises),
        // kills the three that come next, and the last text's Continue sets out for the demo world.
        [Fact]
        public void ANewPlayerPlaysTheTutorialThroughThePortalToItsEnd()
        {
            World.NewGame();
            // Baseline; the test ends by checking that no engine exception was added during the
            // run.
            int exceptions = Engine.exceptionCount;
            WalkTo(Object.FindObjectsOfType<LatestPortalEntity>().Single().transform.position, 1.5f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance.worldLoadInfo.uuid == "tutorial", 3000));
            Step("Welcome to the training ground. Walk with W, A, S and D; spiders lurk near the landing place.");

            FightUntilAText(false);
            Step("A spider is down. Pick up what it drops: fangs and coins.");
            // This text follows the previous one closely, so only 120 frames are allowed.
            Step("You carry wood: enough for a wooden mech. Go to the camp by the landing place.", 120);

            Assert.True(World.RunUntil(() => !GameController.isPaused, 600));
            // Of all camps, the one nearest the portal is the camp by the landing place.
            Transform camp = Object.FindObjectsOfType<GameEntity>().Where(e => e.name == "Camp")
                .OrderBy(e => Vector3.Distance(e.transform.position, Object.FindObjectsOfType<LatestPortalEntity>().Single().transform.position)).First().transform;
            // Not asserted: the walk ends early when the camp text comes up on the way.
            Walk(camp.position, 3f);
            Step("At a camp you craft what you need. Press E beside it and craft the wooden mech.", 120);
            WalkTo(camp.position, 3f);
            Program.Execute("press E");
            Assert.True(World.RunUntil(() => GameObject.Find("UI/Canvas/camp-window") != null, 300));
            // The list row has no unique path, so it is clicked through its object.
            World.ClickOn(Object.FindObjectsOfType<Text>().First(t => t.isActiveAndEnabled && t.text.StartsWith("Wooden mech [")).transform.parent.gameObject);
            Transform buttons = GameObject.Find("UI/Canvas/camp-window/content-buttons").transform;
            // The Craft button is found by its caption among the active children.
            Program.Click("UI/Canvas/camp-window/content-buttons/" + Enumerable.Range(0, buttons.childCount).Select(buttons.GetChild)
                .First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == "Craft").name);
            Program.Execute("press Escape");
            Step("You have a mech. Hold Ctrl to choose it.");

            // The mech wheel: LeftControl held, the pointer to the right of the centre (slot 1), LeftControl let go.
            Program.Run(30);
            Program.Execute("key LeftControl down");
            // 0.9 of the width at half the height points right of the wheel's centre.
            Program.Execute("mouse " + (Screen.width * 0.9f) + " " + (Screen.height / 2f));
            Program.Execute("key LeftControl up");
            Program.Execute("mouse 0 0");
            Step("In the mech, the left mouse button punches. Strike a spider.");
            Assert.Equal("WoodMech_1", Players.GetSlot().name);

            FightUntilAText(true);
            Assert.True(GameController.Service<RageCollector>().GetValue() > 0f);
            // One frame only: FightUntilAText returned because this text is already up.
            Step("Each blow fills your rage; when it is full, hold the attack button to unleash it.", 1);
            // From the moment this text comes, the spiders' deaths are counted (three spiders come for the hero); the last
            // text comes with the third (one blow may kill two).
            Assert.True(World.RunUntil(() => Info.gameObject.activeSelf, 120));
            int killed = 0, ending = 0;
            // ending takes the kill count at the first kill seen while the last text is up. It
            // stays 0 if no such kill comes.
            System.Action<string, object[]> count = (name, args) => { killed++; if (ending == 0 && Info.gameObject.activeSelf) ending = killed; };
            GlobalEvents.AttachToEvent(TutorialService.KILL_SPIDER, count);
            try
            {
                Step("Three spiders more, and the training is over.");
                FightUntilAText(true);
            }
            finally
            {
                // Detached in finally so the handler never outlives the test, even when an
                // assertion fails.
                GlobalEvents.DetachFromEvent(TutorialService.KILL_SPIDER, count);
            }
            Assert.Equal(3, ending);
            Assert.Equal("Training complete. Press Continue to set out.", Info.text.text);
            Program.Click(Panel + "Continue");
            Assert.True(World.RunUntil(() => GameController.isLoaded && GameController.instance != null && GameController.instance.worldLoadInfo.uuid == "Talsacentavr-303", 3000));

            // In the bag the hammer it gives goes into the stone mech (heroes.ini weaponTag = the item's subTag), not into
            // the hero: with the hero chosen in the mech selector its item menu offers no Equip.
            Program.Execute("press Tab");
            Transform selector = GameObject.Find("UI/Canvas/inventory-window/inventory-contents/left/mech-selector").transform;
            Transform[] controls = Enumerable.Range(0, selector.childCount).Select(selector.GetChild).Where(c => c.name == "control").ToArray();
            // The first control chooses the hero.
            World.ClickOn(controls[0].gameObject);
            World.RightClick(World.SlotOf("StoneMech_1_Molot"));
            Assert.Contains("UI/Canvas/inventory-window/menu-window/contents/", Program.Texts());
            Assert.DoesNotContain(": Equip", Program.Texts());
            // Index of the stone mech among the first four slots; First throws if it is absent.
            int stone = Enumerable.Range(0, 4).First(i => Players.GetSlot(i) != null && Players.GetSlot(i).name == "StoneMech_1");
            World.ClickOn(controls[stone].gameObject);
            World.FromMenu("StoneMech_1_Molot", "Equip");
            Assert.Equal("StoneMech_1_Molot", Players.GetSlot(stone).GetComponent<WeaponManager>().GetCurrent().Name);
            // Equipping takes the hammer out of the bag, so none is left there.
            Assert.Equal(0, GameController.Service<InventoryService>().GetItemCount("StoneMech_1_Molot"));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
