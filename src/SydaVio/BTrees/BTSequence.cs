/*
 * Sequence that runs its children in order, moving on after each success and returning on the
 * first child that is running or has failed. It succeeds when all children succeed, and at once
 * when it has none. A running sequence resumes at the child it stopped on.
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
	public class BTSequence:BTNode
	{
		protected int idx;
		protected BTNode lastChild;

		public BTSequence(GameEntity entity, params BTNode[] childNodes):base(entity, childNodes)
		{
			this.idx = 0;
		}

		public override void Reset()
		{
			base.Reset ();
			this.idx = 0;
			this.lastChild = null;
		}

		public override void Stop ()
		{
			if (this.status == BTStatus.NODE_RUNNING) {
				for(int i = 0; i < childNodes.Length; i++) {	
					if(childNodes[i].status == BTStatus.NODE_RUNNING)
						childNodes[i].Stop();
				}
			}
		}

		public override void Visit()
		{
			if (this.status != BTStatus.NODE_RUNNING)
				this.idx = 0;
			
			while (this.idx < childNodes.Length) {
				BTNode child = childNodes[idx];
				BTStatus childStatus = BTStatus.NODE_FAILURE;
				// Moving to another child stops the previous one.
				if(this.lastChild != child) {
					if(this.lastChild != null)
						this.lastChild.Stop();
					this.lastChild = child;
				}

				if(!child.IsSleeping()) {
					child.isCurrentNode = true;
					child.Visit();
					childStatus = child.status;
				}

				if(childStatus == BTStatus.NODE_FAILURE || childStatus == BTStatus.NODE_SUCCESS) {
					childNodes[idx].Stop();
				}

				if(childStatus == BTStatus.NODE_RUNNING || childStatus == BTStatus.NODE_FAILURE) {
					// A sleeping child was not visited and still carries its old status, so the
					// sequence reports failure instead of that stale value.
					if(child.IsSleeping())
						this.status = BTStatus.NODE_FAILURE;
					else
						this.status = child.status;
					return;
				}

				this.idx++;
			}

			this.status = BTStatus.NODE_SUCCESS;
		}
	}
}
