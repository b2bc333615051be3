/*
 * Wraps a root node and runs one tick per Process call, with Reset and events passed on to the
 * root.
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
	public class BTree
	{
		BaseEntity entity;
		BTNode root;

		public BTree(BaseEntity entity, BTNode root)
		{
			this.entity = entity;
			this.root = root;
		}

		public BTStatus Process()
		{
			// A sleeping root is not ticked, and its last status is returned.
			if (root.IsSleeping())
				return root.status;

			root.Visit ();
			// The status is captured before root.Process, which resets a finished root to ready.
			BTStatus status = root.status;
			root.Save ();
			root.Process();

			return status;
		}

		public void Reset()
		{
			root.Reset();
		}

		public void OnEvent(object data)
		{
			root.OnEvent(data);
		}

		public BTNode GetRoot()
		{
			return root;
		}
	}
}
