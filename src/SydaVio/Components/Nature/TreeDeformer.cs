/*
 * Bends a tree built from a chain of child transforms named "1" to "9". Triggers collect
 * characters that touch the tree during a physics step. OnFixedUpdate pushes the chain away from
 * their average offset and then clears the list. OnHit adds a short sway along the attacker's
 * forward direction. With no contact, every segment eases back to its stored local position and
 * rotation. Touch and hit effects come from the config's FX keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using SydaVio.Core;
using SydaVio.Main.Services;
using SydaVio.Main;
using SydaVio;

using SydaVio.Extensions;
using SydaVio.Helpers;

namespace SydaVio.Components.Nature
{
	class TreeDeformer : BaseComponent
	{
		/// <summary>
		/// Filled by OnTriggerStay and cleared at the end of each OnFixedUpdate that uses it; an
		/// entity can appear more than once.
		/// </summary>
		private List<GameEntity> m_AffectEntities;

		private List<Transform> m_Transforms;
		private List<Vector3> m_OriginalPositions;
		private List<Quaternion> m_OriginalRotations;

		public override void Awake()
		{
			base.Awake();

			m_AffectEntities = new List<GameEntity>();

			m_Transforms = new List<Transform>();
			m_OriginalPositions = new List<Vector3>();
			m_OriginalRotations = new List<Quaternion>();

			// Stops at the first missing number, so with children "1", "2" and "4" only two
			// segments are used.
			for (int i = 1; i < 10; i++)
			{
				Transform t = transform.FindChild(i.ToString());

				if (t != null)
				{
					m_Transforms.Add(t);
					m_OriginalPositions.Add(t.localPosition);
					m_OriginalRotations.Add(t.localRotation);
				}
				else
				{
					return;
				}
			}
		}

		public void OnTriggerEnter(Collider c)
		{
			// Touch effects are skipped while the entity cannot be attacked; OnTriggerStay has no
			// such check, so bending still happens.
			if (!InteractionHelper.IsAttackable(Entity, null))
			{
				return;
			}

			GameEntity ge = c.gameObject.GetGameEntity();

			// Only entities with characterClass above 1 count; a missing value reads as 0.
			if (ge != null && ge.config != null && ge.config.GetInt("characterClass", 0) > 1)
			{
				// Plays the touch effect only when the entity was not already touching during the
				// current step.
				if (!m_AffectEntities.Contains(ge))
				{
					StartHitEffects("fx_touch_effect");
				}
			}
		}

		public void OnTriggerExit(Collider c)
		{
			if (!InteractionHelper.IsAttackable(Entity, null))
			{
				return;
			}

			GameEntity ge = c.gameObject.GetGameEntity();

			if (ge != null && ge.config != null && ge.config.GetInt("characterClass", 0) > 1)
			{
				if (m_AffectEntities.Contains(ge))
				{
					StartHitEffects("fx_touch_effect");
				}
			}
		}

		public void OnTriggerStay(Collider c)
		{
			GameEntity ge = c.gameObject.GetGameEntity();

			if (ge != null && ge.config != null && ge.config.GetInt("characterClass", 0) > 1)
			{
				m_AffectEntities.Add(ge);
			}
		}

		Vector3 direction;
		public void OnHit(GameEntity sourceEntity)
		{
			// Sway strength is 0.15–0.35 units along the attacker's forward direction and lasts
			// 0.2 s.
			direction = sourceEntity.cachedTransform.forward * UnityEngine.Random.Range(0.15f, 0.35f);

			hitTimeout = 0.2f;
			StartHitEffects("fx_hit_effect");
		}

		private void StartHitEffects(string effectKey)
		{
			string[] touchEffect = Entity.config.GetStringArray(effectKey);

			// Effects are attached and then detached at once from the config's "fxBank"; a key
			// with no entries does nothing.
			if (touchEffect != null && touchEffect.Length > 0)
			{
				GameController.Service<FXService>().AttachEffects(Entity.gameObject, Entity.config.GetString("fxBank", ""), touchEffect);
				GameController.Service<FXService>().DeattachEffects(Entity.gameObject, Entity.config.GetString("fxBank", ""), touchEffect);
			}
		}

		int m_PreviousAffectCount = 0;
		float hitTimeout = 0;

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (hitTimeout > 0)
			{
				hitTimeout -= Time.deltaTime;

				// The loop starts at 1, so segment 0 never moves, only turns; segment i aims at
				// i·0.4 of the offset, so with an offset of 0.25, segment 3 aims 0.3 further out.
				for (int i = 1; i < m_Transforms.Count; i++)
				{
					Vector3 localPos = m_Transforms[i].localPosition + direction * i * 0.4f;
					m_Transforms[i].localPosition = Vector3.Lerp(m_Transforms[i].localPosition, localPos, Time.deltaTime * 5);

					// Each lower segment is turned to face along the chain, and its yaw is cleared
					// so it only tilts.
					m_Transforms[i - 1].right = -(m_Transforms[i].localPosition - m_Transforms[i - 1].localPosition);
					Vector3 bottomLocalRot = m_Transforms[i - 1].localRotation.eulerAngles;
					bottomLocalRot.y = 0;
					m_Transforms[i - 1].localRotation = Quaternion.Euler(bottomLocalRot);

					// The top segment has no segment above it, so it is aimed using the one below.
					if (i == m_Transforms.Count - 1)
					{
						m_Transforms[i].right = -(m_Transforms[i].localPosition - m_Transforms[i - 1].localPosition);
						bottomLocalRot = m_Transforms[i].localRotation.eulerAngles;
						bottomLocalRot.y = 0;
						m_Transforms[i].localRotation = Quaternion.Euler(bottomLocalRot);
					}
				}
			}
			else
			{
				direction = Vector3.zero;
				hitTimeout = 0;
			}

			if (m_AffectEntities.Count > 0)
			{
				// The deform sound plays only when contact starts, after a step without any.
				if (m_PreviousAffectCount == 0)
				{
					Entity.cachedTransform.AudioPostEvent("Play_" + Entity.GetSoundKey() + "_Deform");
				}

				Vector3 totalForce = Vector3.zero;

				foreach (GameEntity ge in m_AffectEntities)
				{
					Vector3 vec = (ge.transform.position - Entity.transform.position).normalized;
					// Gap between the two surfaces: a distance of 1.5 with radii 0.5 and 0.4 gives
					// 0.6.
					float dist = Mathf.Abs(Vector3.Distance(ge.transform.position, Entity.transform.position) - ge.radius - Entity.radius);
					vec *= dist;
					totalForce += vec;
				}

				totalForce /= m_AffectEntities.Count;
				// The average is put into local space and negated, so the tree bends away from the
				// characters.
				totalForce = -transform.InverseTransformVector(totalForce);

				for (int i = 1; i < m_Transforms.Count; i++)
				{
					// Unlike the hit sway, this pull is measured from the stored rest positions,
					// so it does not build up from step to step.
					Vector3 localPos = m_OriginalPositions[i] + totalForce * i * 0.4f;
					m_Transforms[i].localPosition = Vector3.Lerp(m_Transforms[i].localPosition, localPos, Time.deltaTime * 10);

					m_Transforms[i - 1].right = -(m_Transforms[i].localPosition - m_Transforms[i - 1].localPosition);
					Vector3 bottomLocalRot = m_Transforms[i - 1].localRotation.eulerAngles;
					bottomLocalRot.y = 0;
					m_Transforms[i - 1].localRotation = Quaternion.Euler(bottomLocalRot);

					if (i == m_Transforms.Count - 1)
					{
						m_Transforms[i].right = -(m_Transforms[i].localPosition - m_Transforms[i - 1].localPosition);
						bottomLocalRot = m_Transforms[i].localRotation.eulerAngles;
						bottomLocalRot.y = 0;
						m_Transforms[i].localRotation = Quaternion.Euler(bottomLocalRot);
					}
				}

				m_PreviousAffectCount = m_AffectEntities.Count;

				m_AffectEntities.Clear();
			}
			else
			{
				// Resting covers segment 0 too, which brings back the tilt the hit or push gave
				// it.
				for (int i = 0; i < m_Transforms.Count; i++)
				{
					m_Transforms[i].localPosition = Vector3.Lerp(m_Transforms[i].localPosition, m_OriginalPositions[i], Time.deltaTime * 5f);
					m_Transforms[i].localRotation = Quaternion.Lerp(m_Transforms[i].localRotation, m_OriginalRotations[i], Time.deltaTime * 5f);
				}

				m_PreviousAffectCount = m_AffectEntities.Count;
			}
		}
	}
}
