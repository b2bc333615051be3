/*
 * Leaf node that turns a yes-or-no test on the entity into success or failure. It only evaluates
 * while the node is ready, so the result holds until the node is reset.
 */
using UnityEngine;
using SydaVio;
using SydaVio.Components.Weapons;
using SydaVio.Entities;
using SydaVio.Entities.Player;
using SydaVio.AI;
using SydaVio.Services;
using SydaVio.DamageSystem;
using SydaVio.Core;

namespace SydaVio.BTrees
{
	public class BTConditionalNode:BTNode
	{
		protected readonly BTConditionalDelegate _conditionalDelegate;

		public BTConditionalNode(GameEntity entity, BTConditionalDelegate conditionalDelegate):base(entity)
		{
			_conditionalDelegate = conditionalDelegate;
		}

		public override void Visit ()
		{
			if (status == BTStatus.NODE_READY) {
				if(_conditionalDelegate != null) {
					// The delegate also receives this node, so it can read the node's config or
					// storage.
					status = _conditionalDelegate(entity, this) ? BTStatus.NODE_SUCCESS : BTStatus.NODE_FAILURE;
				}
				else{
					status = BTStatus.NODE_FAILURE;
				}
			}
		}
	}
}
