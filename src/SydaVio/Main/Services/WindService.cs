/*
 * Simulates gusty wind around the scene's WindZone. Update toggles a pulse on or off every 1 to 5
 * seconds with a new random force of 0 to 7. Separately, it turns the zone to a random yaw every 2
 * to 10 seconds. GetWindVector3 combines the two into a horizontal force vector. Init must run
 * before Update, since it finds the zone and seeds both timers.
 */
using System;
using UnityEngine;
using SydaVio.Extensions;
using SydaVio.Services;

namespace SydaVio.Main.Services
{
    public class WindService : BaseService
    {
        WindZone m_WindZone;
        float m_ChangeTimeout= 0.0f;
        float m_MinChangeTimeout = 2.0f;
        float m_MaxChangeTimeout = 10.0f;
        float m_PulseTimeout = 0.0f;
        float m_MinPulseTimeout = 1.0f;
        float m_MaxPulseTimeout = 5.0f;
        float m_PulseForce = 0.0f;
        float m_PulseForceMin = 0.0f;
        float m_PulseForceMax = 7;
        bool m_InPulse = false;

        public WindService()
        {
            
        }

        public override void Init()
        {
            base.Init();

            m_WindZone = UnityEngine.Object.FindObjectOfType<WindZone>();

            m_PulseTimeout = UnityEngine.Random.Range(m_MinPulseTimeout, m_MaxPulseTimeout);
            m_ChangeTimeout = UnityEngine.Random.Range(m_MinChangeTimeout, m_MaxChangeTimeout);
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            m_PulseTimeout -= Time.deltaTime;
            if (m_PulseTimeout < 0)
            {
                m_PulseTimeout = UnityEngine.Random.Range(m_MinPulseTimeout, m_MaxPulseTimeout);
                // Each expiry flips between gusting and calm, so calm and gust intervals
                // alternate.
                m_InPulse = !m_InPulse;
                m_PulseForce = UnityEngine.Random.Range(m_PulseForceMin, m_PulseForceMax);
            }

            m_ChangeTimeout -= Time.deltaTime;
            if (m_ChangeTimeout < 0)
            {
                m_WindZone.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
                m_ChangeTimeout = UnityEngine.Random.Range(m_MinChangeTimeout, m_MaxChangeTimeout);
            }

            base.Update();
        }

        public Vector3 GetWindVector3()
        {
            // Returns zero while calm. During a pulse, the force along X is rotated about Y by the
            // zone's yaw, converted to radians.
            if (!m_InPulse) return Vector3.zero;

            return new Vector3(m_PulseForce, 0.0f, 0.0f).RotateAroundY(m_WindZone.transform.rotation.eulerAngles.y * Mathf.Deg2Rad);
        }
    }
}
