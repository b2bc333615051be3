/*
 * Each frame, fades entities that sit between the camera and the player and restores those no
 * longer in the way. Update sphere-casts along the camera-to-player line and sets 0.2 transparency
 * on hit entities close to the camera. It then restores full opacity on anything faded last frame
 * but not hit now, and keeps the current set for the next frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Extensions;
using SydaVio.Services;
using SydaVio.Core;
using SydaVio.Entities.Camera;

namespace SydaVio.Main.Services
{
    public class TransparentForwardService : BaseService
    {
        float m_Falloff;
        List<GameObject> m_TransparencyList;
        List<GameObject> m_AffectedObjects;

        public TransparentForwardService()
        {
            m_Falloff = 20.0f;
            m_AffectedObjects = new List<GameObject>();
            m_TransparencyList = new List<GameObject>();
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            float distanceToPlayer = (GameController.instance.playerEntity.transform.position - CameraEntity.current.transform.position).magnitude;

            // The cast starts m_Falloff behind the camera and stops 2 units short of the player:
            // with a falloff of 20 and the player 10 away, it runs 28 units with radius 1.
            RaycastHit[] hits = Physics.SphereCastAll(new Ray(CameraEntity.current.transform.position - CameraEntity.current.transform.forward * m_Falloff, GameController.instance.playerEntity.transform.position - CameraEntity.current.transform.position), 1.0f, distanceToPlayer - 2.0f + m_Falloff);
            Debug.DrawRay(CameraEntity.current.transform.position - CameraEntity.current.transform.forward * m_Falloff, GameController.instance.playerEntity.transform.position - CameraEntity.current.transform.position);
            m_AffectedObjects.Clear();

            foreach (RaycastHit hit in hits)
            {
                float objectDistance = Vector3.Distance(hit.point, CameraEntity.current.transform.position);

                // Only hits within m_Falloff of the camera are faded.
                if (objectDistance < m_Falloff)
                {
                    GameEntity entity = hit.transform.gameObject.GetGameEntity();
                    if (entity != null)
                    {
                        entity.gameObject.Transparency(0.2f);
                        m_AffectedObjects.Add(entity.gameObject);
                    }
                }
            }

            for (int i = 0; i < m_TransparencyList.Count; i++)
            {
                if (m_AffectedObjects.IndexOf(m_TransparencyList[i]) < 0)
                {
                    m_TransparencyList[i].Transparency(1.0f);
                }
            }

            // Skipped when both lists are empty, since there is nothing to carry over.
            if (m_TransparencyList.Count != 0 || m_AffectedObjects.Count != 0)
            {
                // Save original
                m_TransparencyList = new List<GameObject>(m_AffectedObjects);
            }

            base.Update();
        }
    }
}
