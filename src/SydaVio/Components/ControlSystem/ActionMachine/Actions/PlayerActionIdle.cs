/*
 * Plays occasional idle variations while the player stands still, using a timer built from
 * idleMinTimeout and idleMaxTimeout (defaults 3 and 6). When the timer fires and idleCount is
 * above zero, Update picks a weighted variant, crossfades to ActiveIdle and posts a matching sound
 * event; the timer is restarted on every firing. Update always returns false, so the action never
 * finishes by itself, and stopping it snaps the animator back to Idle.
 */
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Helpers;
using UnityEngine;

namespace SydaVio.Components.ControlSystem.ActionMachine.Actions
{
    public class PlayerActionIdle : BaseAction
    {
        private Animator m_Animator;
        private GameEntity m_Entity;
        private int m_IdleCount;
        private string m_IdleVariable;
        private float m_MinIdleTimeout;
        private float m_MaxIdleTimeout;
        private SimpleTimer m_Timer;
        private float[] m_IdlePriorities;

        public PlayerActionIdle(GameObject obj) : base(-1000, false, "idle")
        {
            m_Animator = obj.GetComponent<Animator>();
            m_Entity = obj.GetGameEntity();
            m_IdleCount = m_Entity.config.GetInt("idleCount", 0);
            m_IdleVariable = m_Entity.config.GetString("idleString", "idle_type");
            m_MinIdleTimeout = m_Entity.config.GetFloat("idleMinTimeout", 3f);
            m_MaxIdleTimeout = m_Entity.config.GetFloat("idleMaxTimeout", 6f);
            m_Timer = new SimpleTimer(m_MinIdleTimeout, m_MaxIdleTimeout);
            m_IdlePriorities = m_Entity.config.GetFloatArray("idlePriority");
        }

        public override void OnStartRunning()
        {
            base.OnStartRunning();
            m_Timer.Restart();
        }

        public override void OnStopRunning()
        {
            m_Animator.CrossFadeIfExist("Idle", 0f);
            base.OnStopRunning();
        }

        public override bool Update()
        {
            if (m_Timer.Update())
            {
                if (m_IdleCount > 0)
                {
                    if (m_Entity.IsAnimatorParameterExists(m_IdleVariable))
                    {
                        // The variant index chosen from the idlePriority weights is written only
                        // if the animator has that float parameter, default idle_type.
                        m_Animator.SetFloat(m_IdleVariable, RandomHelper.SelectIndexByPriorities(m_IdlePriorities));
                    }

                    m_Animator.CrossFadeIfExist("ActiveIdle", 0.01f);
                    // The event name is built from the entity's sound key, as
                    // Play_<key>_ActiveIdle.
                    m_Entity.cachedTransform.AudioPostEvent("Play_" + m_Entity.GetSoundKey() + "_ActiveIdle");
                }

                m_Timer.Restart();
            }

            return false;
        }
    }
}
