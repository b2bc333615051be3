/*
 * Defines a two-legged giant boss and GiantBossPart, the hitbox component that giant bosses attach
 * to their leg objects. The boss turns off collision detection on its own character controller and
 * adds parts to LEG_1 and LEG_2. On each OnUpdate it copies two bone positions onto the parts
 * rather than reparenting them. A part stands in for its owner: it takes the owner's config, links
 * its DamageProcessor to the owner's and forwards received damage. It answers attackable and
 * targetable from the owner's state, and on collision sends fragile messages to entities on the
 * Small and Big layers. SetParent uses the DamageProcessor that the part's Awake adds.
 */
using SydaVio.Entities.Player;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Interfaces;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SydaVio.Entities.Enemies.Giant
{
    public class GiantBossEntity : EnemyEntity
    {
        private readonly GiantBossPart[] parts = new GiantBossPart[2];

        public override void Awake()
        {
            base.Awake();

            characterController.detectCollisions = false;		

			parts[0] = cachedTransform.FindChild("LEG_1").gameObject.AddComponent<GiantBossPart>();
            parts[1] = cachedTransform.FindChild("LEG_2").gameObject.AddComponent<GiantBossPart>();

            for (int index = 0; index < parts.Length; index++)
            {
                parts[index].SetParent(this);
            }

            SetPartsActive(false);
        }

        public void SetPartsActive(bool flag)
        {
            for (int index = 0; index < parts.Length; index++)
            {
                parts[index].gameObject.SetActive(flag);
            }
        }

        public override void ShowHealthBar()
        {

        }

        public override void Load(Zentevel.WorldStream.Grid.SpaceStorage storage)
        {
            base.Load(storage);
            SetPartsActive(true);
            // Sets three times unit scale on every Load, whatever scale the prefab had.
            this.transform.localScale = UnityEngine.Vector3.one * 3;
        }
        public override void PreDestroy()
        {
            base.PreDestroy();
            SetPartsActive(false);
        }
        public override void OnDeathComplete(TimerResult result)
        {
            base.OnDeathComplete(result);
            CameraEntity.current.UnstackBoss(this);
        }
        public override void OnChangeVisibility(bool flag)
        {
            base.OnChangeVisibility(flag);
            if (flag && !isDeath)
            {
                CameraEntity.current.StackBoss(this);
            }
            else
            {
                CameraEntity.current.UnstackBoss(this);
            }
        }
        public override bool IsAttackable(GameEntity byEntity = null)
        {
            // The body accepts no attacker; each part answers attackability for itself.
            return false;
        }
        public override bool IsTargetable(GameEntity byEntity = null)
        {
            return false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            SyncParts();
        }

        public void SyncParts()
        {
            // Only position is copied, so the parts keep their own rotation; LEG_1 follows
            // AlienRLegDigit11 and LEG_2 follows AlienLLegDigit11.
            parts[0].cachedTransform.position = cachedTransform.AdvancedFind("AlienRLegDigit11").position;
			parts[1].cachedTransform.position = cachedTransform.AdvancedFind("AlienLLegDigit11").position;
        }
    }

    public class GiantBossPart : GameEntity, IAttackable, Main.Interfaces.ITargetable
    {
        private EnemyEntity m_Parent;

        private Animator animator;
        private Collider collider;
        public override void Awake()
        {
            base.Awake();
            gameObject.AddComponent<SydaVio.DamageSystem.Components.DamageProcessor>();
            collider = GetComponent<Collider>();
        }

        public void SetParent(EnemyEntity parent)
        {
            m_Parent = parent;
            animator = m_Parent.GetComponent<Animator>();
			config = parent.config;
			// Both this part and the owner must already have a DamageProcessor at this point.
			GetComponent<SydaVio.DamageSystem.Components.DamageProcessor>().proxyProcessor = m_Parent.GetComponent<SydaVio.DamageSystem.Components.DamageProcessor>();
        }

        public override void Update()
        {
            // Flagged as moved every frame before base.Update, so hasChanged checks always see the
            // part as moved.
            transform.hasChanged = true;
            base.Update();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
			// Only parts whose names contain 1 or 2 toggle their collider; on four-legged bosses,
			// LEG_3 and LEG_4 are left as they are.
			if (animator != null && (name.Contains("1") || name.Contains("2")))
			{
				if (animator.GetCurrentAnimatorStateInfo(0).IsTag("punch"))
				{
					collider.enabled = false;
				}
				else
				{
					collider.enabled = true;
				}
			}
        }

        bool IAttackable.IsAttackable(GameEntity byEntity = null)
        {
            // Requires the owner to be enabled, alive and not a friend of byEntity, with its
            // isAttackable config flag (default true) not set to false.
            return m_Parent.isEnabled && !m_Parent.isDeath && !m_Parent.IsFriend(byEntity) && m_Parent.config.GetBool("isAttackable", true);
        }

		bool Main.Interfaces.ITargetable.IsTargetable(GameEntity byEntity = null)
		{
			return ((IAttackable)this).IsAttackable(byEntity);
		}

        // отправляем урон моду
        public virtual void OnDamageReceive(DamageSystem.DamageBlock damageBlock)
        {
            // Damage whose source is the owner itself is dropped; sourceEntity must be set,
            // because its GUID is read directly.
            if (m_Parent != null && damageBlock.sourceEntity.GUID != m_Parent.GUID)
            {
                m_Parent.SendMessage("OnDamageReceive", damageBlock, SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void OnCollisionEnter(Collision c)
        {
            GameEntity entity = c.gameObject.GetGameEntity();
            if (entity == null) return;
            
			// Small-layer entities get OnFragile, Big-layer ones get OnFragile and OnFragileForce,
			// and others get nothing; the owner, not the part, is passed.
			if (entity.gameObject.layer == LayerMask.NameToLayer("Small"))
			{
				entity.SendMessage("OnFragile", m_Parent, SendMessageOptions.DontRequireReceiver);
			}
			if (entity.gameObject.layer == LayerMask.NameToLayer("Big"))
			{
				entity.SendMessage("OnFragile", m_Parent, SendMessageOptions.DontRequireReceiver);
				entity.SendMessage("OnFragileForce", m_Parent, SendMessageOptions.DontRequireReceiver);
			}
        }

        public EnemyEntity GetParent()
        {
            return m_Parent;
        }
    }
}
