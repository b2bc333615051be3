/*
 * Lets a trap catch the entity. TryTrap stops the mover, cross-fades to "Idle", turns off the
 * enemy's action machine and always reports success.
 */
using SydaVio.Components.Character;
using SydaVio.Entities.Constructions;
using SydaVio.Extensions;
using SydaVio.Main.Interfaces;
using SydaVio.Core;
using UnityEngine;
using SydaVio.Entities.Enemies;
using SydaVio.DamageSystem;
using SydaVio.Services;

namespace SydaVio.Components.Enemy
{
    public class TrappableComponent : BaseComponent, ITrappable
    {

		private Mover mover;
        
		private Animator animator;

		public override void Awake()
		{
			base.Awake();
			this.mover = GetComponent<Mover>();
		    this.animator = GetComponent<Animator>();
		}
		
		bool ITrappable.TryTrap(TrapEntity trapEntity)
		{
			// Needs a Mover and an Animator on the same object and an EnemyEntity owner, since
			// none of them is null-checked.
			this.mover.Stop();
			this.animator.CrossFadeIfExist("Idle", 0f, -1);
            (this.Entity as EnemyEntity).SetActiveActionMachine(false);
			return true;
		}
    }
}
