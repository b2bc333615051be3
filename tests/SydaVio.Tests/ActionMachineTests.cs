/*
 * Drives CharacterActionMachine with logging Step actions that finish after a set number of
 * updates, and checks from the log which action runs on each update: priority order, resumption of
 * an interrupted continuous action, fallback to idle, and Flush.
 */
using System.Collections.Generic;
using SydaVio.Components.ControlSystem.ActionMachine;
using Xunit;

namespace SydaVio.Tests
{
    public class ActionMachineTests
    {
        class Step : BaseAction
        {
            public int frames;
            public readonly List<string> log;
            public Step(int priority, bool continuous, string name, int frames, List<string> log) : base(priority, continuous, name) { this.frames = frames; this.log = log; }
            /// <summary>
            /// Logs the name and counts down frames, so an action with frames 3 finishes on its
            /// third update.
            /// </summary>
            public override bool Update() { log.Add(name); return --frames <= 0; }
        }

        [Fact]
        public void HigherPriorityRunsFirstThenContinuousResumesThenIdle()
        {
            var log = new List<string>();
            // Given int.MaxValue frames, idle never finishes during the test.
            var machine = new CharacterActionMachine(new Step(0, true, "idle", int.MaxValue, log));
            var walk = new Step(1, true, "walk", 3, log);
            var hit = new Step(5, false, "hit", 1, log);

            machine.PushAction(walk);
            machine.Update();
            machine.PushAction(hit);
            Assert.Same(hit, machine.GetCurrentAction());
            for (int i = 0; i < 4; i++) machine.Update();

            // Walk runs once (3 to 2), higher-priority hit runs and ends, walk resumes twice (to
            // 0), then idle takes over.
            Assert.Equal(new[] { "walk", "hit", "walk", "walk", "idle" }, log);
            Assert.True(machine.IsEmpty());
        }

        [Fact]
        public void LowerPriorityActionWaitsAndFlushDropsAll()
        {
            var log = new List<string>();
            var machine = new CharacterActionMachine(new Step(0, true, "idle", int.MaxValue, log));
            machine.PushAction(new Step(5, false, "attack", 2, log));
            machine.PushAction(new Step(1, true, "move", 5, log));
            // Attack at priority 5 stays current even though move was pushed after it.
            Assert.Equal("attack", machine.GetCurrentAction().name);
            Assert.True(machine.IsActionExists("move"));

            // After Flush and one update, only the idle action is left to run.
            machine.Flush();
            machine.Update();
            Assert.Equal("idle", machine.GetCurrentAction().name);
        }
    }
}
