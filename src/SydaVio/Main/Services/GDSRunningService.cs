/*
 * Runs global script machines and feeds them named events. On start it loads each script listed in
 * the globalscripts table, then each world script. A world script that has include or exclude
 * entries is paired with a room rule. The machine and rule lists grow in step, so rule i belongs
 * to machine i. The service sends START to all machines, subscribes to every global event, sends
 * UPDATE every few seconds, and sends STOP on Destroy. Each event sets the machine's EVENT meta
 * (and PARAM, when given) before Execute.
 */
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Core;
using GoliathScriptMachine;
using SydaVio.Services;
using SydaVio.Zentevel;
using SydaVio.Extensions;

namespace SydaVio.Main.Services
{
    public class GDSRunningService : BaseService
    {
        private List<ScriptMachine> m_GlobalMachines;
        private List<GlobalMachineRule> m_GlobalMachineRules;

        private float m_Timeout = 3;
        private float m_MaxTimeout = 3;

        public GDSRunningService()
        {
            m_GlobalMachines = new List<ScriptMachine>();
            m_GlobalMachineRules = new List<GlobalMachineRule>();
        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            string[] common = ConfigDatabase.instance.GetTable("globalscripts").GetStringArray("global", "script");
            string[] world = GameController.instance.worldFacade.worldConfig.worldScripts;

            for (var i = 0; i < common.Length; i++)
            {
                RunScript(common[i]);
            }

            for (var i = 0; i < world.Length; i++)
            {
                // The include and exclude arrays are indexed the same way as worldScripts, so each
                // needs at least as many entries.
                string excludes = GameController.instance.worldFacade.worldConfig.worldScriptExcludes[i];
                string includes = GameController.instance.worldFacade.worldConfig.worldScriptIncludes[i];

                if (!string.IsNullOrEmpty(includes) || !string.IsNullOrEmpty(excludes))
                {
                    RunWorldScript(world[i], new GlobalMachineRule(includes, excludes));
                }
                else
                {
                    RunWorldScript(world[i]);
                }
            }

            // START is forced past the room rules, so every machine receives it at startup.
            RunEvent("START", true);
            // The wildcard subscription begins only after START has run.
            GlobalEvents.AttachToEvent("*", OnGlobalEventExecuted);
        }

        private void OnGlobalEventExecuted(string event_name, object[] param)
        {
            RunEvent(event_name, param);
        }

        public void RunScript(string scriptPath, GlobalMachineRule rule = null)
        {
            ScriptMachine machine = ScriptMachine.DeserializeLocal(scriptPath);
            machine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext("global:" + scriptPath));
            m_GlobalMachines.Add(machine);
            // A null rule means the machine receives every event.
            m_GlobalMachineRules.Add(rule);
        }

        public void RunWorldScript(string scriptPath, GlobalMachineRule rule = null)
        {
            ScriptMachine machine = ScriptMachine.DeserializeLocal(scriptPath);
            // Appending the world load uuid gives each loaded world its own context for the same
            // script. RunScript's key has no uuid, so that context is shared across worlds.
            machine.CreateNodeAssembly(GameController.Service<GlobalStorageService>()
                .GetScriptMachineContext("global:" + scriptPath + GameController.instance.worldLoadInfo.uuid));
            m_GlobalMachines.Add(machine);
            m_GlobalMachineRules.Add(rule);
        }

        public void RunEvent(string ev, bool force = false)
        {
            for (var i = 0; i < m_GlobalMachines.Count; i++)
            {
                // Rules are rechecked per machine on every event unless force is set.
                if (force || m_GlobalMachineRules[i] == null || m_GlobalMachineRules[i].CheckRules())
                {
                    m_GlobalMachines[i].SetMeta("EVENT", ev);
                    m_GlobalMachines[i].Execute();

                }
            }
        }

        public void RunEvent(string ev, object[] param, bool force = false)
        {
            for (var i = 0; i < m_GlobalMachines.Count; i++)
            {
                if (force || m_GlobalMachineRules[i] == null || m_GlobalMachineRules[i].CheckRules())
                {
                    m_GlobalMachines[i].SetMeta("EVENT", ev);
                    m_GlobalMachines[i].SetMeta("PARAM", param);
                    m_GlobalMachines[i].Execute();
                }
            }
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            // The countdown runs on frame time. With m_MaxTimeout at 3, UPDATE fires about every
            // three seconds rather than every frame.
            m_Timeout -= Time.deltaTime;

            if (m_Timeout < 0)
            {
                m_Timeout = m_MaxTimeout;
                RunEvent("UPDATE");
            }
        }

        public override void Destroy()
        {
            // STOP is forced so every machine receives it, whatever room the player is in.
            RunEvent("STOP", true);
            base.Destroy();
        }
    }
}
