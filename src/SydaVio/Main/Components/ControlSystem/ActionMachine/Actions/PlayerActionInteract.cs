/*
 * Walks the player to a target and runs a repeated interaction animation on it until the target's
 * remaining interaction count is used up. The constructor picks an animator interaction type from
 * the target's configured or component-supplied state name. OnStartRunning swaps in the interact
 * weapon, picks the reach distance, and either sets a move target or goes straight to
 * OnMoveComplete. Update moves through the Moving, Iteracting, Success and Fail states. Animation
 * events passed to OnEvent send OnInteract to the target and lower interactCounter. OnStopRunning
 * undoes the weapon swap, the pathfinding change, the damage subscription and the intent.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Libs.Input;
using SydaVio.Components.Character;
using SydaVio.Components.Nature;
using SydaVio.Components.Weapons;
using SydaVio.Components.ControlSystem.ActionMachine;

namespace SydaVio.Main.Components.ControlSystem.ActionMachine.Actions
{
	public class PlayerActionInteract : BaseAction
	{
		private const string INTERACT_TRIGGER_KEY = "interact";
		private readonly string INTERACT_INT_KEY = "interact_type";
		private readonly GameEntity sourceEntity;
		private readonly GameEntity targetEntity;

		private IntentData intentData;
		private const string intentTag = "interact";

		private readonly Animator animator;
		private readonly Mover mover;
		private readonly MeleeWeaponManager weaponManager;
		private readonly PlayerHandContainer handContainer;
		private InteractReceiverComponent targetInteractReceiverComponent;

		private ActionInteractState currentState;
		private string previousWeapon;
		private System.Collections.Hashtable previousWeaponData;
		private int interactCounter;
		private bool start;
		private int interactType = 0;
		/// <summary>
		/// Seconds left at normal priority. Update lowers it by the frame time, so after about 0.4
		/// s of running GetPriority drops to 0.
		/// </summary>
		private float mostPriorityTimeout = 0.4f;
		private bool isAnimationStarted;

		public PlayerActionInteract(GameEntity entity, GameEntity target) : base(2, false, "interact")
		{
			sourceEntity = entity;
			targetEntity = target;
			start = true;

			mover = sourceEntity.GetComponent<Mover>();
			animator = sourceEntity.GetComponent<Animator>();
			weaponManager = entity.GetComponent<MeleeWeaponManager>();
			handContainer = sourceEntity.GetComponent<PlayerHandContainer>();
			targetInteractReceiverComponent = targetEntity.GetComponent<InteractReceiverComponent>();
			
			if (handContainer != null)
			{
				// Empty string is the default when the target config has no "instrument_for_use"
				// key.
				handContainer.SetInstrument(target.config.GetString ( "instrument_for_use", ""));
			}
			
			string animationStateName = target.config.GetString ( "interactAnimatorState", "");
			// A receiver component's AnimationStateName overrides the config value.
			if (targetInteractReceiverComponent != null)
			{
				animationStateName = targetInteractReceiverComponent.AnimationStateName;
			}
			
			// Maps the state name to the integer written to the animator's "interact_type"
			// parameter. "Fast" maps to -1, which OnMoveComplete treats as an instant interaction.
			// Unrecognised names fall back to 0, the same value as "Interact".
			switch (animationStateName)
			{
				case "AxeCut":
					interactType = 2;
					break;
				case "PickCut":
					interactType = 3;
					break;
				case "Interact":
					interactType = 0;
					break;
				case "Take":
					interactType = 1;
					break;
				case "Fast":
					interactType = -1;
					break;
				default:
					interactType = 0;
					break;
			}
		}

		public override int GetPriority ()
		{
			if (mostPriorityTimeout < 0f)
			{
				return 0;
			}

			return base.GetPriority();
		}

		public override void OnStartRunning()
		{
			// A target that is neither interactable nor takeable fails at once. None of the setup
			// below runs, so previousWeapon stays null and OnStopRunning leaves the weapon alone.
			if (!InteractionHelper.IsInteractable(targetEntity) && !InteractionHelper.IsTakeable(targetEntity))
			{
				currentState = ActionInteractState.Fail;
			}
			else
			{
				mover.Stop();
				currentState = ActionInteractState.Moving;

				GlobalEvents.AttachToEvent("PlayerGetDamage", OnPlayerAttaked);

				// Saves the current weapon's name and data so OnStopRunning can restore it
				// exactly.
				previousWeapon = weaponManager.GetCurrent().Name;
				previousWeaponData = weaponManager.GetCurrent().data;
				string weaponName = sourceEntity.config.GetString("interactWeapon", "");
				weaponManager.SetWeapon(weaponName, null);

				mover.isPathfindingEnabled = false;

				interactCounter = 0;
				isAnimationStarted = false;

				// The reach defaults to the target's "interact_distance", or else to the newly set
				// interact weapon's attack distance for index 0. Heroes can then override it with
				// "interact_distance_hero" and everyone else with "interact_distance_mech". The
				// cast requires the source to be a CharacterEntity.
				float distance = targetEntity.config.GetFloat("interact_distance", weaponManager.GetCurrent().GetAttackDistance(0));
				if(((CharacterEntity)sourceEntity).characterClass == CharacterClass.Hero) distance = targetEntity.config.GetFloat("interact_distance_hero", distance);
				else distance = targetEntity.config.GetFloat("interact_distance_mech", distance);
				
				// Already within reach means no movement is needed, and the interaction starts in
				// this same call.
				if (targetEntity.GetEffectiveDistance(sourceEntity.gameObject) > distance)
				{
					currentState = ActionInteractState.Moving;
					mover.AddTarget(targetEntity.gameObject, distance);
				}
				else
				{
					OnMoveComplete();
				}
			}
		}

		public override void OnStopRunning()
		{
			animator.CrossFadeIfExist("Idle", 0f, 0);
			GlobalEvents.DetachFromEvent("PlayerGetDamage", OnPlayerAttaked);
			
			mover.Stop();
			if (handContainer != null)
			{
				handContainer.SetInstrument("");
			}
			if (previousWeapon != null)
			{
				weaponManager.SetWeapon(previousWeapon, previousWeaponData);
			}

			mover.isPathfindingEnabled = true;
			StopIntent();
		}

		public override bool Update()
		{
			// Runs before the state switch, so the priority decay continues in every state.
			mostPriorityTimeout -= Time.deltaTime;

			switch (currentState)
			{
				case ActionInteractState.Moving:
					if (!InteractionHelper.IsInteractable(targetEntity) && !InteractionHelper.IsTakeable(targetEntity))
					{
						currentState = ActionInteractState.Fail;
					}

					// The mover having no target means it has arrived or stopped, and either case
					// begins the interaction.
					if (!mover.IsHaveTarget())
					{
						OnMoveComplete();
					}
					break;
				case ActionInteractState.Iteracting:
					// Holding interact starts another swing, but only once the previous swing has
					// returned to idle.
					if (InputService.adaptiveControll.IsInteracting() && !isAnimationStarted)
					{
						Interact();
					}

					// A swing counts as finished once the animator is back in a state tagged
					// "interact_idle" and is not mid-transition. Only then is the counter checked,
					// so the last swing always plays out before Success.
					if (animator.GetCurrentAnimatorStateInfo(0).IsTag("interact_idle") && isAnimationStarted && !animator.IsInTransition(0))
					{
						isAnimationStarted = false;

						if (interactCounter <= 0)
						{
							currentState = ActionInteractState.Success;
						}
					}

					break;
				case ActionInteractState.Success:
					if (currentState == ActionInteractState.Success)
					{
						targetEntity.transform.AudioPostEvent("Play_" + targetEntity.GetSoundKey() + "_Interact_Stop");
					}
					break;
				case ActionInteractState.Fail:
					break;
			}

			return currentState == ActionInteractState.Success || currentState == ActionInteractState.Fail;
		}

		/// <summary>
		/// Sets the trigger and the type together. Advancing the animator by 0.01 s makes it
		/// evaluate them now rather than at its next regular update.
		/// </summary>
		private void Interact()
		{
			animator.SetTrigger(INTERACT_TRIGGER_KEY);
			animator.SetInteger(INTERACT_INT_KEY, interactType);
			
			animator.Update(0.01f);

			isAnimationStarted = true;
		}

		private enum ActionInteractState
		{
			Moving,
			Iteracting,
			Success,
			Fail
		}

		private void OnMoveComplete()
		{
			mover.SetRotateTarget(targetEntity.cachedTransform, 0);
			Interact();
			currentState = ActionInteractState.Iteracting;

			if (targetInteractReceiverComponent != null)
			{
				// Remaining interactions, worked example: with CountOffInteraction 5 and
				// NumberCountOfInteraction 2, interactCounter is 3 and needs three "interactstep"
				// events.
				interactCounter = targetInteractReceiverComponent.CountOffInteraction - targetInteractReceiverComponent.NumberCountOfInteraction;
				targetEntity.cachedTransform.AudioPostEvent("Play_" + targetEntity.GetSoundKey() + "_Interact_Start");
			}
			else
			{
				interactCounter = 1;
			}
			
			// Fast interactions skip the step events and finish immediately with a single
			// OnInteract.
			if (interactType < 0)
			{
				targetEntity.SendMessage("OnInteract", sourceEntity, SendMessageOptions.DontRequireReceiver);
				currentState = ActionInteractState.Success;
			}
			
			SendIntents(intentTag);
		}

		/// <summary>
		/// Subscribed to "PlayerGetDamage" while the action runs. Any damage aborts the interaction
		/// on the next Update.
		/// </summary>
		public void OnPlayerAttaked(string name, params object[] param)
		{
			currentState = ActionInteractState.Fail;
		}

		public override void OnEvent(object evdata)
		{
			string eventname = (string)evdata;
			if (eventname == "interactstep")
			{
				targetEntity.transform.AudioPostEvent("Play_" + targetEntity.GetSoundKey() + "_Interact_Process");
				
				targetEntity.SendMessage("OnHit", sourceEntity, SendMessageOptions.DontRequireReceiver);
				// "interactModifer" is how many interactions one step applies. When it is not 1,
				// the leftover count is absorbed rather than left as a partial step. With modifer
				// 3 and counter 4, the step takes all 4. With modifer 3 and counter 2, it takes 2.
				// With modifer 3 and counter 10, it takes 3, leaving 7.
				int modifer = sourceEntity.config.GetInt("interactModifer", 1);
				if (modifer != 1)
				{
					if (interactCounter == modifer + 1)
					{
						modifer = interactCounter;
					}
					else if (modifer >= interactCounter)
					{
						modifer = interactCounter;
					}
				}

				for (int i = 0; i < modifer; i++)
				{
					targetEntity.SendMessage("OnInteract", sourceEntity, SendMessageOptions.DontRequireReceiver);
				}
				
				interactCounter -= modifer;
			}
		}
		
		private void SendIntents(string intent)
		{
			var sender = sourceEntity.GetComponent<IntentSender>();
			// The intent is kept in a field so StopIntent can remove this exact instance later.
			intentData = new IntentData(targetEntity, sourceEntity, intent, null);
			sender.SendIntent(intentData);
		}

		private void StopIntent()
		{
			if (intentData != null)
			{
				var sender = sourceEntity.GetComponent<IntentSender>();
				sender.RemoveIntent(intentData);
				intentData = null;
			}
		}
	}
}
