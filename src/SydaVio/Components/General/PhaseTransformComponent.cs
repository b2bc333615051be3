/*
 * Switches child objects on and off by day-time phase. Awake pairs each comma-separated phase list
 * from phasecontrol_phases with the child named at the same index in phasecontrol_transforms.
 * OnUpdate then activates each child whose list holds the current phase name and deactivates the
 * rest, checking once every five seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Zentevel;

namespace SydaVio.Components.General
{
	public class PhaseTransformComponent : BaseComponent
	{
		List<List<string>> m_ControlPhases;
		List<Transform> m_ControlTransforms;

		public override void Awake()
		{
			base.Awake();

			string[] phases = Entity.config.GetStringArray("phasecontrol_phases");
			string[] transforms = Entity.config.GetStringArray("phasecontrol_transforms");
			
			m_ControlPhases = new List<List<string>>();

			for (int i = 0; i < phases.Length; i++)
			{
				// Both these lists and the current phase are lower-cased, so case doesn't matter.
				// Spaces are not trimmed, so "Day, Night" yields "day" and " night".
				phases[i] = phases[i].ToLower();
				string[] str = phases[i].Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries );

				m_ControlPhases.Add(new List<string>(str));
			}

			m_ControlTransforms = new List<Transform>();

            for (int i= 0; i < transforms.Length; i++)
            {
				m_ControlTransforms.Add( transform.FindChild(transforms[i]) );
			}
		}
        private float m_Timeout = 0f;
        private float m_MaxTimeout = 5f;
		public override void OnUpdate ()
		{
			base.OnUpdate();
            // m_Timeout starts at 0, so the first update checks at once and later checks come
            // every m_MaxTimeout seconds.
            if (m_Timeout <= 0f)
            {
                string currentPhase = GameController.Service<DayTimeService>().GetCurrentPhaseName().ToLower();
                
                // Index i of m_ControlPhases pairs with index i of m_ControlTransforms, so the
                // transforms array needs at least as many entries as the phases array.
                for (int i = 0; i < m_ControlPhases.Count; i++)
                {
                    if (m_ControlPhases[i].IndexOf(currentPhase) > -1)
                    {
                        if (m_ControlTransforms[i].gameObject.activeSelf == false)
                        {
                            m_ControlTransforms[i].gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (m_ControlTransforms[i].gameObject.activeSelf == true)
                        {
                            m_ControlTransforms[i].gameObject.SetActive(false);
                        }
                    }
                }
                m_Timeout = m_MaxTimeout;
            }
            m_Timeout -= Time.deltaTime;
		}
    }
}
