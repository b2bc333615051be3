/*
 * Hides or shows all child renderers of the entity. Without a target, it rechecks every 0.5 s and
 * stays visible only in the dark night phase. With a target, any damage sent or received reveals
 * it and restarts the "invisibleTimeout" countdown. When that runs out it hides again, unless it
 * is dark night. IInvisible callers read the state through IsInvisible.
 */
using SydaVio.Components.Weapons;
using SydaVio.Core;
using SydaVio.DamageSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Main.Interfaces;
using SydaVio.Services;
using UnityEngine;

namespace SydaVio.Components.Enemy
{
    public class InvisibilityComponent : BaseComponent, IInvisible
	{
		private float checkInvisibleTimeoutMax = 0.5f;

		private float checkInvisibleTimeout = 0.5f;

		private bool isMeshVisible = true;

		private Renderer[] renderers;

		private float invisibleTimeout;

		public override void Awake() {
			base.Awake();
			// Renderers are collected once, so children added later are not toggled.
			renderers = this.GetComponentsInChildren<Renderer>();
		}

		public void OnDamageReceive(DamageBlock damageData)
		{
			if (damageData.GetSourceEntity() != null && !this.isMeshVisible)
			{
				if (damageData.GetSourceWeapon() != null && damageData.GetSourceEntity().CheckType("Player"))
				{
					string type = damageData.GetSourceWeapon() is ShootingWeapon ? "SHOOT" : "MELEE";

				}
			}
			this.SetMeshVisible(true);
			// With the default of 2, an entity that keeps its target turns invisible 2 s after its
			// last hit, outside dark night.
			this.invisibleTimeout = this.Entity.config.GetFloat("invisibleTimeout", 2f);
		}

		public void OnDamageSended(DamageBlock damageData)
		{
			this.SetMeshVisible(true);
			this.invisibleTimeout = this.Entity.config.GetFloat("invisibleTimeout", 2f);
		}

		public override void OnUpdate()
		{
            base.OnUpdate();

			// The cast requires the entity to be an EnemyEntity.
			if (!((EnemyEntity)this.Entity).IsHaveTarget())
			{
				this.checkInvisibleTimeout -= Time.deltaTime;
				if (this.checkInvisibleTimeout < 0.0f)
				{
					this.checkInvisibleTimeout = this.checkInvisibleTimeoutMax;
					this.SetMeshVisible(this.IsNeedToBeVisible());
				}
			}
			else
			{
				this.invisibleTimeout -= Time.deltaTime;
				if (this.invisibleTimeout <= 0.0f && !this.IsNeedToBeVisible() && this.isMeshVisible)
				{
					this.SetMeshVisible(false);
				}
			}
		}

		public bool IsNeedToBeVisible()
		{
			return GameController.Service<DayTimeService>().IsPhase(DayTimeService.ePhase.PHASE_DARK_NIGHT);
		}

		public void SetMeshVisible(bool flag)
		{
			// Returning early leaves the renderers untouched when the state already matches.
			if (this.isMeshVisible == flag)
			{
				return;
			}
            for (int i = 0; i < renderers.Length; i++)
            {
				renderers[i].enabled = flag;
            }
			this.isMeshVisible = flag;
		}

		public bool IsInvisible()
		{
			return !this.isMeshVisible;
		}
    }
}
