/*
 * On first access the entity lookup walks up through the transform's parents and keeps the first
 * GameEntity it finds. Both Awake and OnLoad bind the entity's three update events, and OnDestroy
 * unbinds them. Handlers are added only once per entity, and a component that comes to sit under
 * another entity moves its handlers there. Subclasses only override the On* hooks.
 */
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components
{
    // Base of the entity components: finds its GameEntity (on its object or a parent) and runs OnUpdate,
    // OnFixedUpdate and OnLateUpdate from the entity's update events, so only while the entity is enabled.
    public class BaseComponent : MonoBehaviour
    {
        private GameEntity m_Entity;
        private GameEntity m_Bound;

        public GameEntity Entity
        {
            get
            {
                // A null result isn't kept, so a later access searches again, for example after
                // the object has been placed under an entity.
                if (m_Entity == null)
                {
                    for (Transform t = transform; t != null && m_Entity == null; t = t.parent)
                    {
                        m_Entity = t.GetComponent<GameEntity>();
                    }
                }
                return m_Entity;
            }
        }

        public virtual void Awake()
        {
            Bind();
        }

        private void Bind()
        {
            GameEntity entity = Entity;
            // Binding again to the same entity is skipped, so the handlers are never added twice.
            if (entity == m_Bound)
            {
                return;
            }
            Unbind();
            if (entity != null)
            {
                entity.OnUpdateEvent += EntityUpdate;
                entity.OnFixedUpdateEvent += EntityFixedUpdate;
                entity.OnLateUpdateEvent += EntityLateUpdate;
                m_Bound = entity;
            }
        }

        private void Unbind()
        {
            // The cast to object compares the plain reference, so an entity that Unity already
            // reports as destroyed still gets its handlers removed.
            if ((object)m_Bound != null)
            {
                m_Bound.OnUpdateEvent -= EntityUpdate;
                m_Bound.OnFixedUpdateEvent -= EntityFixedUpdate;
                m_Bound.OnLateUpdateEvent -= EntityLateUpdate;
                m_Bound = null;
            }
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void EntityUpdate()
        {
            // `this` is false once the component is destroyed, so a handler that is still
            // subscribed then does nothing.
            if (this && isActiveAndEnabled)
            {
                OnUpdate();
            }
        }

        private void EntityFixedUpdate()
        {
            if (this && isActiveAndEnabled)
            {
                OnFixedUpdate();
            }
        }

        private void EntityLateUpdate()
        {
            if (this && isActiveAndEnabled)
            {
                OnLateUpdate();
            }
        }

        public virtual void OnLoad(SpaceStorage storage)
        {
            // Binds again in case the entity found now differs from the one bound at Awake.
            Bind();
        }

        public virtual void OnSave(SpaceStorage storage)
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnReset()
        {
        }

        public virtual void OnUnload()
        {
        }
    }
}
