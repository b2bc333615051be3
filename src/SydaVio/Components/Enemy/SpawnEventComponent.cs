/*
 * Spawns a child entity after death. OnEnemyDeath arms a flag and the next SpawnChildEntity call
 * consumes it, so repeated calls spawn only one child per death.
 */
using SydaVio.Extensions;
using UnityEngine;

namespace SydaVio.Components.Enemy
{
    public class SpawnEventComponent : BaseComponent
    {
        private bool isWaitingForEvent = false;

		public void OnEnemyDeath()
		{
			this.isWaitingForEvent = true;
		}

		public void SpawnChildEntity()
		{
			if(!this.isWaitingForEvent) {
				return;
			}

			this.isWaitingForEvent = false;

            string childName = this.Entity.config.GetString("spawnChildName", "");
            float forward = this.Entity.config.GetFloat("spawnChildForward", 0.0f);
            float right = this.Entity.config.GetFloat("spawnChildRight", 0.0f);

            Vector3 pos = this.transform.position;
			// The offset is in the entity's own frame. Forward 2 and right 1 place the child 2
			// units ahead and 1 to the right.
			pos += this.transform.forward * forward + this.transform.right * right;
                
			// The child is created as not respawnable and then given the parent's rotation.
			BaseEntity entity = EntityFactory.CreateInWorld(childName, pos, new System.Collections.Hashtable() { { "isRespawnable", "false" } }, true, null);
			if(entity != null)
			{
				entity.transform.rotation = transform.rotation;
			}
		}
    }
}
