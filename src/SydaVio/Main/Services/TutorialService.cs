/*
 * Runs the tutorial script only when the loaded world is the tutorial one. On start it subscribes
 * each tutorial state event to Callback, loads the script machine from its gds file with the
 * "tutorial" context from GlobalStorageService, runs it once with STATE "first - load", and raises
 * BEGIN_STATE five seconds later. Each later event runs the script with STATE set to the event
 * name. Update runs the script with STATE "SECONDLEFT" once per elapsed second.
 */
using SydaVio.Core;
using SydaVio.Services;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using GoliathScriptMachine;

namespace SydaVio.Main.Services
{
    public class TutorialService : BaseService
    {
        /// <summary>
        /// Event names the tutorial listens for; each name is passed to the script as its STATE.
        /// </summary>
        public static string BEGIN_STATE = "begin-state";
        public static string KILL_SPIDER = "KILL_SPIDER";
        public static string HAVE_TREE_ADN_ROCKS_STATE = "have-tree-and-rocks-state";
        public static string CAMP_STATE = "camp-state";
        public static string HAVE_MECH_STATE = "has-mech-state";
        public static string PUNCH_SPIDER_STATE = "punch-spider-state";
        public static string HAVE_RAGE_STATE = "have-rage-state";
        public static string THREE_SPIDERS_STATE = "three-spiders-state";
        public static string END_STATE = "end-state";

        private const string gdsScript = "data/config/gds/scripts/tutorial/tutorial_script.gds";
        private ScriptMachine goliathScriptMachine;
        /// <summary>
        /// Seconds counted toward the next SECONDLEFT run; starting at 1 makes the first Update run
        /// it at once.
        /// </summary>
        private float timeout = 1;

        private string tutorialWorld = "data/config/worlds/test.xml";

        public override void OnServiceStart()
        {
            base.OnServiceStart();

            if (!IsAvalible())
            {
                return;
            }

            GlobalEvents.AttachToEvent(BEGIN_STATE, Callback);
            GlobalEvents.AttachToEvent(KILL_SPIDER, Callback);
            GlobalEvents.AttachToEvent(HAVE_TREE_ADN_ROCKS_STATE, Callback);
            GlobalEvents.AttachToEvent(CAMP_STATE, Callback);
            GlobalEvents.AttachToEvent(HAVE_MECH_STATE, Callback);
            GlobalEvents.AttachToEvent(PUNCH_SPIDER_STATE, Callback);
            GlobalEvents.AttachToEvent(HAVE_RAGE_STATE, Callback);
            GlobalEvents.AttachToEvent(THREE_SPIDERS_STATE, Callback);
            GlobalEvents.AttachToEvent(END_STATE, Callback);
            goliathScriptMachine = ScriptMachine.DeserializeLocal(gdsScript);
            goliathScriptMachine.CreateNodeAssembly(SydaVio.Core.GameController.Service<GlobalStorageService>().GetScriptMachineContext("tutorial"));
            goliathScriptMachine.SetMeta("STATE", "first - load");
            goliathScriptMachine.Execute();
            // The coroutine runs on GameController's instance, which raises BEGIN_STATE after five
            // seconds.
            GameController.instance.StartCoroutine(StartTutorial());            
        }

        private IEnumerator StartTutorial()
        {
            yield return new WaitForSeconds(5);
            GlobalEvents.Execute(BEGIN_STATE);
        }

        /// <summary>
        /// Events are global, so the world is checked again before the script runs.
        /// </summary>
        private void Callback(string eventName, object[] objects)
        {
            if (!IsAvalible())
            {
                return;
            }
            goliathScriptMachine.SetMeta("STATE", eventName);
            goliathScriptMachine.Execute();
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();
            if (!IsAvalible())
            {
                return;
            }
            if (goliathScriptMachine != null)
            {
                timeout += Time.deltaTime;
                // Runs once per whole elapsed second and catches up after slow frames: 0.2 plus a
                // 2.5 s frame gives 2.7, so two runs, leaving 0.7.
                while (timeout > 1)
                {
                    timeout--;
                    goliathScriptMachine.SetMeta("STATE", "SECONDLEFT");
                    goliathScriptMachine.Execute();
                }
            }
        }

        public bool IsAvalible()
        {
            // Returns false until GameController exists, so nothing runs before the game is set
            // up.
            if (GameController.instance == null)
                return false;

            return  GameController.instance.worldLoadInfo.uuid == "tutorial";

        }
    }
}
