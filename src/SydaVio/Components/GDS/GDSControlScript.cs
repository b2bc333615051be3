/*
 * Drives an entity's behaviour from a node script. OnLoad reads the script path from the entity
 * config, deserializes a ScriptMachine, binds it to a context keyed by entity GUID plus path, and
 * runs it once with STATE "LOAD". Later game events (death, interaction, visibility, a tick per
 * elapsed second, trigger enter and exit) each set STATE and execute the machine, with TARGET set
 * only for that run. Query methods let the script answer through ExecuteResult and return -1 or
 * false when no script is loaded. Physics contacts are collected per step and compared in
 * OnFixedUpdate to raise enter and exit events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GoliathScriptMachine;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.GDS
{
    public class GDSControlScript : BaseComponent
    {
        /// <summary>
        /// Entities reported by OnTriggerStay or OnCollisionEnterEvent since the last fixed update.
        /// The same entity may appear more than once, and the capacity of 30 only presizes the
        /// list.
        /// </summary>
        private List<GameEntity> frameTriggers = new List<GameEntity>(30);
        /// <summary>
        /// Copy of frameTriggers from the previous fixed update, used to tell which contacts are
        /// new and which have ended.
        /// </summary>
        private List<GameEntity> previousFrameTriggers = new List<GameEntity>(30);
        private ScriptMachine mScriptMachine;
        private string controlScript;

        /// <summary>
        /// Seconds accumulated toward the next SECONDLEFT event in OnUpdate.
        /// </summary>
        private float timeout;

        public override void OnLoad(SpaceStorage storage)
        {
            // Dropping any earlier machine means that a missing or empty script leaves the
            // component with no machine, and every event method then does nothing.
            mScriptMachine = null;
            controlScript = null;

            base.OnLoad(storage);

            // controlScript was just set to null, so without a controlScript config entry the path
            // stays null and no machine is created.
            controlScript = Entity.config.GetString("controlScript", controlScript);

            if (!String.IsNullOrEmpty(controlScript) && File.Exists(PathUtils.GetPath(controlScript)))
            {
                mScriptMachine = ScriptMachine.DeserializeLocal(controlScript);
                // The context is requested under the entity GUID concatenated with the script
                // path, so the same script on two entities uses two different keys.
                mScriptMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(Entity.GUID + controlScript));
                mScriptMachine.SetMeta("Entity", Entity);
                mScriptMachine.SetMeta("STATE", "LOAD");
                mScriptMachine.SetMeta("#GUID", Entity.GUID);
                mScriptMachine.SetMeta("GUID", Entity.GUID);
                mScriptMachine.Execute();
            }
            // Resets the tick accumulator so the first SECONDLEFT fires a little over one second
            // after load.
            timeout = 0f;
        }
        public void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
        {
            if(state == HealthComponent.HEALTH_STATE.STATE_DEATH)
            {
                if(mScriptMachine != null)
                {
                    mScriptMachine.SetMeta("STATE", "DEATH");
                    mScriptMachine.Execute();
                }
            }
        }

        public void InteractActionStarted()
        {
            if(mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "INTERACTACTIONSTARTED");
                mScriptMachine.Execute();
            }
        }

        public override void OnUnload()
        {
            base.OnUnload();
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "UNLOAD");
                mScriptMachine.Execute();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (mScriptMachine != null)
            {
                // One SECONDLEFT fires per whole second of accumulated time. For example, 0.7 plus
                // a 0.6 s frame gives 1.3, which fires one event and leaves 0.3. A 2.5 s stall
                // fires two events and leaves 0.5. Because the test is strict, exactly 1.0 waits
                // for the next frame.
                timeout += Time.deltaTime;
                while( timeout > 1f )
                {
                    timeout -= 1f;
                    mScriptMachine.SetMeta("STATE", "SECONDLEFT");
                    mScriptMachine.Execute();
                }
            }
        }

        public override void OnSave( SpaceStorage storage )
        {
            base.OnSave(storage);
            // Only the script path is stored, and OnLoad rebuilds the machine from it.
            storage.SetString("controlScript", controlScript);
        }

        public void InteractUse()
        {
            // Reports a use with no source entity and an interaction count of 1.
            Interact(null, 1);
        }

        public void Interact(GameEntity source, int InteractCount)
        {
            if (mScriptMachine != null)
            {
                // interact_number is stored in the machine's global context as a string and is
                // overwritten in place when it already exists.
                if (mScriptMachine.globalContext.ContainsKey("interact_number")) mScriptMachine.globalContext["interact_number"] = InteractCount.ToString();
                else mScriptMachine.globalContext.Add("interact_number", InteractCount.ToString());
                mScriptMachine.SetMeta("STATE", "INTERACT");
                mScriptMachine.SetMeta("TARGET", source);
                mScriptMachine.Execute();
                // TARGET is cleared after the run so that later events which don't set it never
                // see this entity.
                mScriptMachine.SetMeta("TARGET", null);
            }
        }
        public bool HaveScript()
        {
            return (mScriptMachine != null);
        }
        public int IsAttackable(GameEntity source)
        {
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "ISATTACKABLE");
                mScriptMachine.SetMeta("TARGET", source);
                // The meaning of the result is set by the script, and the -1 below marks only that
                // no script is loaded.
                int result = mScriptMachine.ExecuteResult();
                mScriptMachine.SetMeta("TARGET", null);
                return result;
            }
            return -1;
        }

        public int IsTargetable(GameEntity source)
        {
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "ISTARGETABLE");
                mScriptMachine.SetMeta("TARGET", source);
                int result = mScriptMachine.ExecuteResult();
                mScriptMachine.SetMeta("TARGET", null);
                return result;
            }
            return -1;
        }

        public bool IsNeedInteractReciverLogic()
        {
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "ISNEEDINTERACTLOGIC");
                // A positive script result means receiver logic is needed. Zero, a negative
                // result, or no script means it is not.
                return mScriptMachine.ExecuteResult() > 0;
            }
            return false;
        }

        public int IsInteractable()
        {
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", "ISINTERACTABLE");
                return mScriptMachine.ExecuteResult();
            }
            return -1;
        }

        public void OnTriggerEnterEx(GameEntity entity)
        {
            // Only Character or Player entities raise TRIGGERENTER. Other entities still enter the
            // contact lists and are filtered out here.
            if (mScriptMachine != null && entity != null && ( entity.CheckType("Character") || entity.CheckType("Player") ) )
            {
                mScriptMachine.SetMeta("STATE", "TRIGGERENTER");
                mScriptMachine.SetMeta("TARGET", entity);
                mScriptMachine.Execute();
                mScriptMachine.SetMeta("TARGET", null);
            }
        }

        public void OnTriggerStay(Collider c)
        {
            if (mScriptMachine != null)
            {
                // Colliders with no game entity are skipped.
                var enty = c.gameObject.GetGameEntity();
                if (enty != null)
                {
                    frameTriggers.Add(enty);
                }
            }
        }

        public void OnCollisionEnterEvent(GameEntity entity)
        {
            if (mScriptMachine != null)
            {
                frameTriggers.Add(entity);
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Without a machine the contact lists are never filled, so there is nothing to
            // compare.
            if (mScriptMachine == null)
                return;

            // An entity seen now but not in the previous step has just entered. For example,
            // previous {A,B} and current {B,C} fire enter for C and exit for A, and B gets no
            // event.
            foreach (var t in frameTriggers)
            {
                if (!previousFrameTriggers.Contains(t))
                {
                    OnTriggerEnterEx(t);
                }
            }

            foreach (var t in previousFrameTriggers)
            {
                if (!frameTriggers.Contains(t))
                {
                    OnTriggerExitEx(t);
                }
            }

            // The current contacts become the baseline for the next step, and the frame list is
            // emptied so that only contacts reported again count as still present.
            previousFrameTriggers.Clear();
            previousFrameTriggers.AddRange(frameTriggers);

            frameTriggers.Clear();
        }



        public void OnTriggerExitEx(GameEntity entity)
        {
            if (mScriptMachine != null && entity != null && ( entity.CheckType("Character") || entity.CheckType("Player") ) )
            {
                mScriptMachine.SetMeta("STATE", "TRIGGEREXIT");
                mScriptMachine.SetMeta("TARGET", entity);
                mScriptMachine.Execute();
                mScriptMachine.SetMeta("TARGET", null);
            }
        }

        public void OnChangeVisibility(bool flag)
        {
            if (mScriptMachine != null)
            {
                mScriptMachine.SetMeta("STATE", (flag ? "BECOMEVISIBLE" : "BECOMEINVISIBLE"));
                mScriptMachine.Execute();
            }

            // The quest attention service is told of every visibility change, whether or not a
            // script is loaded.
            GameController.Service<QuestAttentionService>().OnGuidVisible(Entity);
        }
        public void SendEvent(string ev)
        {
            if(mScriptMachine != null)
            {
                // Lets other code raise any script state by name.
                mScriptMachine.SetMeta("STATE", ev);
                mScriptMachine.Execute();
            }
        }

        public void SwitchScript(string newScript)
        {
            // The machine is rebuilt only for a non-empty path, and an empty path changes only the
            // saved path. Unlike OnLoad, it checks no file and sets only the Entity and STATE
            // metas before the LOAD run.
            controlScript = newScript;
            if (!String.IsNullOrEmpty(controlScript))
            {
                mScriptMachine = ScriptMachine.DeserializeLocal(controlScript);
                mScriptMachine.CreateNodeAssembly(GameController.Service<GlobalStorageService>().GetScriptMachineContext(Entity.GUID + controlScript));
                mScriptMachine.SetMeta("Entity", Entity);
                mScriptMachine.SetMeta("STATE", "LOAD");
                mScriptMachine.Execute();
            }
        }
    }
}
