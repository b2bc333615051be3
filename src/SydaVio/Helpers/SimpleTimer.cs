/*
 * A countdown timer driven by calls to Update, with a duration chosen at random between a minimum
 * and a maximum on every Restart.
 */
using System;
using UnityEngine;

namespace SydaVio.Helpers { 
    public class SimpleTimer
    {
        public SimpleTimer(float minTimeout, float maxTimeout) {
            m_MinTimeout = minTimeout;
            m_MaxTimeout = maxTimeout;
            Restart();
        }

        public SimpleTimer(float timeout)
        {
            m_MinTimeout = timeout;
            m_MaxTimeout = timeout;
            Restart();
        }

        public void Restart() {
            // Equal bounds, or a minimum above the maximum, use the minimum as a fixed duration.
            m_CurrentTimeoutSetted = m_MinTimeout < m_MaxTimeout ? UnityEngine.Random.Range(m_MinTimeout, m_MaxTimeout) : m_MinTimeout;
            m_CurrentTimeout = m_CurrentTimeoutSetted;
            m_IsStopped = false;
        }

        public void Stop() {
            m_IsStopped = true;
        }

        /// <summary>
        /// Remaining fraction: 1 just after Restart, falling to 0, so a 2-second timer after 0.5
        /// seconds gives 0.75. A zero duration returns 0.
        /// </summary>
        public float GetNormalizedTime() {
            if (m_CurrentTimeoutSetted == 0) return 0;
            return Mathf.Clamp01(m_CurrentTimeout / m_CurrentTimeoutSetted);
        }
        /// <summary>
        /// true if timer is out
        /// </summary>
        public bool Update(float time) {
            // A stopped timer never fires, and its remaining time stays frozen until Restart.
            if (m_IsStopped) return false;
            m_CurrentTimeout -= time;
            // Once expired, it keeps returning true on every later call until Restart.
            return m_CurrentTimeout <= 0;
        }
        public bool Update()
        {
            return Update(Time.deltaTime);
        }

        private float m_MinTimeout;
        private float m_MaxTimeout;
        private float m_CurrentTimeoutSetted;
        private float m_CurrentTimeout;
        private bool m_IsStopped;
    }
}
