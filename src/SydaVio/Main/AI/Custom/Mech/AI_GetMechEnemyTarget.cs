/*
 * Behaviour-tree node that, when ready, takes the entity's priority enemy, checks it, and on
 * success stores it under "target" in the parent's storage for later nodes. If there is no target,
 * or the target is more than 25 units from the player, the node fails and puts the parent to sleep
 * for 5. A target that cannot be attacked just fails.
 */
namespace SydaVio.Main.AI.Custom.Mech
{
	using SydaVio.BTrees;
	using SydaVio.Components.Character;
	using SydaVio.Core;
	using SydaVio.Entities.Player;
	using SydaVio.Extensions;
	using SydaVio.Helpers;
	using SydaVio.Main.Entities.Enemies.Giant;
	using UnityEngine;

	public class AI_GetMechEnemyTarget : BTNode
	{
		public AI_GetMechEnemyTarget(GameEntity entity) : base(entity, null)
		{
		}

		public override void Visit()
		{
			if (this.status == BTStatus.NODE_READY)
			{
				var target = (this.entity as CharacterEntity).GetPriorityEnemy();

				// An enemy on the DisabledCollision layer is replaced by the result of its IBoss
				// component's GetParrentTarget. The null check below also covers that result.
				if (target != null && target.gameObject.layer == LayerMask.NameToLayer("DisabledCollision"))
				{
					var bossProcessorComponent = target.gameObject.GetComponent<IBoss>();

					target = bossProcessorComponent.GetParrentTarget(this.entity);
				}

				if (target == null)
				{
					this.status = BTStatus.NODE_FAILURE;

					this.parent.Sleep(5);
				}
				else if (Vector3.Distance(GameController.instance.playerEntity.cachedTransform.position, target.cachedTransform.position) > 25)
				{
					// When the target is too far from the player, the entity's "enemy"
					// relationships are cleared before the node fails.
					this.entity.GetComponent<RelationshipComponent>().ClearByType("enemy");

					this.status = BTStatus.NODE_FAILURE;

					this.parent.Sleep(5);
				}
				else if (!InteractionHelper.IsAttackable(target, this.entity))
				{
					this.status = BTStatus.NODE_FAILURE;
				}
				else
				{
					this.status = BTStatus.NODE_SUCCESS;

					this.parent.storage["target"] = target;

				}
			}
		}
	}
}
