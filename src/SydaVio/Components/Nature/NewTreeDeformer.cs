/*
 * Bends a tree-like object away from nearby characters through animator parameters "x" and "y",
 * and plays touch, hit and deform effects. Trigger callbacks, only while this entity is
 * attackable, keep a list of overlapping objects whose entity has characterClass above 1. OnUpdate
 * prunes disabled ones, then averages their offsets into a local-space push that drives the
 * parameters, or eases them back to zero when nothing overlaps.
 */
using System.Collections.Generic;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using UnityEngine;

namespace SydaVio.Components.Nature
{

    public class NewTreeDeformer : BaseComponent
    {
        private List<GameObject> m_AffectEntities;
        private Animator animator;
        private EnviromentStateComponent enviromentStateComponent;

        /// <summary>
        /// Overlap count from the previous OnUpdate; zero means the tree was at rest, which lets
        /// the deform sound play only when the list goes from empty to non-empty.
        /// </summary>
        private int m_previousAffectCount = 0;

        public override void Awake()
        {
            base.Awake();
            m_AffectEntities = new List<GameObject>();
            animator = GetComponent<Animator>();
            enviromentStateComponent = GetComponent<EnviromentStateComponent>();
        }

        public void OnTriggerStay(Collider c)
        {
            if (!InteractionHelper.IsAttackable(Entity))
                return;
            var e = c.gameObject.GetGameEntity();
            // Objects are added in OnTriggerStay, not Enter, and Contains keeps each one in the
            // list once.
            if (e != null && e.config != null && e.config.GetInt("characterClass", 0) > 1 && !m_AffectEntities.Contains(c.gameObject))
            {
                m_AffectEntities.Add(c.gameObject);
            }
        }

        public void OnTriggerEnter(Collider c)
        {
            if (!InteractionHelper.IsAttackable(Entity))
                return;
            var e = c.gameObject.GetGameEntity();
            if (e != null && e.config != null)
            {
                // The touch effect fires on entry only for qualifying objects not yet in the list.
                if (e.config.GetInt("characterClass", 0) > 1 && !m_AffectEntities.Contains(c.gameObject))
                {
                    StartHitEffects("fx_touch_effect");
                }
            }
        }

        public void OnTriggerExit(Collider c)
        {
            // Objects never tracked are ignored on exit, so only tracked ones trigger the second
            // touch effect.
            if (m_AffectEntities.Contains(c.gameObject))
            {
                m_AffectEntities.Remove(c.gameObject);

                StartHitEffects("fx_touch_effect");
            }
        }


        public void OnHit(GameEntity sourceEntity)
        {
            StartHitEffects("fx_hit_effect");
            animator.PlayIfExist("Hit");
        }

        /// <summary>
        /// Reads effect names under effectKey from the entity config and attaches then detaches
        /// them in the same call using the fxBank setting; a missing or empty list does nothing.
        /// </summary>
        private void StartHitEffects(string effectKey)
        {
            var fx = Entity.config.GetStringArray(effectKey);
            if (fx != null && fx.Length != 0)
            {
                GameController.Service<FXService>().AttachEffects(Entity.gameObject, Entity.config.GetString("fxBank", ""), fx);
                GameController.Service<FXService>().DeattachEffects(Entity.gameObject, Entity.config.GetString("fxBank", ""), fx);
            }
        }


        public override void OnUpdate()
        {
            base.OnUpdate();
            // At most one disabled entity is removed per frame, because the loop breaks after the
            // first removal.
            for (int i = 0; i < m_AffectEntities.Count; i++)
            {
                if (!InteractionHelper.IsEnable(m_AffectEntities[i].GetGameEntity()))
                {
                    m_AffectEntities.Remove(m_AffectEntities[i]);
                    break;
                }
            }
            if (m_AffectEntities.Count == 0)
            {
                if (Entity.IsAnimatorParameterExists("x"))
                {
                    animator.SetFloat("x", Mathf.Lerp(animator.GetFloat("x"), 0, Time.deltaTime), 0.1f, Time.deltaTime * 40);
                    animator.SetFloat("y", Mathf.Lerp(animator.GetFloat("y"), 0, Time.deltaTime), 0.1f, Time.deltaTime * 40);
                }

                m_previousAffectCount = 0;
            }
            else
            {
                if (m_previousAffectCount == 0)
                {
                    Entity.cachedTransform.AudioPostEvent("Play_" + Entity.GetSoundKey() + "_Deform");
                }

                Vector3 overallDelta = Vector3.zero;
                foreach (var other in m_AffectEntities)
                {
                    var e = other.GetGameEntity();
                    Vector3 dif = (e.transform.position - Entity.transform.position).normalized;

                    // d is the gap between the two surfaces, centre distance minus both radii,
                    // taken as absolute so overlap pushes as well.
                    float d = Mathf.Abs(Vector3.Distance(e.transform.position, Entity.transform.position) - e.radius - Entity.radius);
                    dif *= d;
                    overallDelta += dif;
                }
                overallDelta = overallDelta / m_AffectEntities.Count;
                // The averaged offset is turned into local axes and negated; a component of
                // magnitude 2 or more leaves its parameter unchanged, otherwise it is doubled,
                // sign-flipped and clamped to [-1, 1], e.g. negated z = -0.3 gives x = 0.6.
                overallDelta = -transform.InverseTransformVector(overallDelta);
                if (Mathf.Abs(overallDelta.z) < 2)
                    animator.SetFloat("x", Mathf.Clamp(-overallDelta.z * 2, -1, 1), 0.1f, Time.deltaTime);
                if (Mathf.Abs(overallDelta.x) < 2)
                    animator.SetFloat("y", Mathf.Clamp(-overallDelta.x * 2, -1, 1), 0.1f, Time.deltaTime);
                m_previousAffectCount = m_AffectEntities.Count;
            }
        }
    }
}
