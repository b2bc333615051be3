/*
 * A text label that follows a game entity on screen for a set time. The service calls Setup on a
 * pooled instance. Each LateUpdate projects the point height units above the entity to screen
 * space and counts the timeout down. Once the timeout reaches zero, the label hands itself back
 * through the service's Release.
 */
using UnityEngine;
using UnityEngine.UI;

using SydaVio.Core;
using SydaVio.Entities.Camera;

namespace SydaVio.Services
{
	public class TextOverCharacter : MonoBehaviour
	{		
		private Text m_Text;
        private float m_Timeout;
		private TextOverCharacterService m_Service;
        private GameEntity m_TargetEntity;

        public void Awake()
        {
            m_Text = GetComponent<Text>();
        }

        public void Setup(TextOverCharacterService service, GameEntity entity, string message, float timeout)
        {
            m_Text.text = message;
            m_Service = service;
            m_TargetEntity = entity;
            m_Timeout = timeout;
            // Positioned at once so the first shown frame already sits over the entity.
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            m_Text.rectTransform.position = CameraEntity.mainCamera.WorldToScreenPoint(m_TargetEntity.transform.position + m_TargetEntity.height * Vector3.up);
        }

		public void LateUpdate()
		{
            UpdatePosition();
            m_Timeout -= Time.deltaTime;
            if (m_Timeout <= 0f)
			{
				Release();
			}
		}

        public GameEntity GetEntity()
        {
            return m_TargetEntity;
        }

		public void Release()
		{
			m_Service.Release(this);
		}
	}
}
