/*
 * Turns the entity's head toward its priority enemy through CCDIK solvers. Awake finds the IK
 * target and the head from config and collects the CCDIK components. OnUpdate enables the solvers
 * and moves the target while the entity has a target, and disables them when it has none.
 */
using UnityEngine;
using RootMotion.FinalIK;
using SydaVio.Extensions;

namespace SydaVio.Components.Enemy
{
    public class EnemyHeadIKController : BaseComponent
    {
        private CCDIK[] ik;

		private Transform target;

		private Transform head;

        public override void Awake()
        {
            base.Awake();
            this.target = this.Entity.cachedTransform.AdvancedFind(this.Entity.config.GetString("target_transform", "target"));
            this.head = this.Entity.cachedTransform.AdvancedFind(this.Entity.config.GetString("head_transform", "AlienHead"));
			this.ik = base.GetComponents<CCDIK>();
        }
        
        public override void OnUpdate()
        {
			if(this.Entity.IsHaveTarget() && this.ik != null && this.target != null)
			{
				for (int i = 0; i < this.ik.Length; i++) {
					if (!this.ik[i].enabled) {
						this.ik[i].enabled = true;
					}
				}

				GameEntity target = this.Entity.GetPriorityEnemy();
				// The solvers stay enabled even when no priority enemy is returned.
				if(target == null) {
					return;
				}

				// Aims at half the enemy's height above its root, giving a direction measured from
				// the head.
				Vector3 position = target.cachedTransform.position + new Vector3(0f, target.height / 2f, 0f) - this.head.position;
				// The point lies 10 units from the head along that direction. Slerp with t =
				// Time.deltaTime * 15 (about 0.25 at 60 fps) places the target that far between
				// the head and the point each frame. It starts from the head, not from the
				// target's previous position.
				this.target.position = Vector3.Slerp(this.head.position, this.head.position + position.normalized * 10f, Time.deltaTime * 15f);
			}	
			else if(!this.Entity.IsHaveTarget() && this.ik != null && this.target != null)
			{
				for (int j = 0; j < this.ik.Length; j++) {
					if (this.ik[j].enabled) {
						this.ik[j].enabled = false;
					}
				}
			}
        }
    }
}
