/*
 * Turns player input into actions on a CharacterActionMachine, and can hand the same character to
 * a behaviour tree when switched to AI mode. OnUpdate first advances the pickup helper and then,
 * unless the gear screen is open or a lock timer is running, calls the input handlers in a fixed
 * order before ticking the machine. SearchingThings picks currentLabelEntity and highlights nearby
 * entities, and Interact later acts on that choice. OnTriggerStay raises a water flag that
 * OnFixedUpdate reads and clears every physics step to start or end swimming. Damage callbacks and
 * SwitchAI flush the same machine or push actions onto it.
 */
using System.Collections.Generic;
using System.Linq;
using SydaVio.Components.Character;
using SydaVio.Components.ControlSystem.ActionMachine;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Components.ControlSystem.SpellActions;
using SydaVio.Components.Weapons;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Drop;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Interfaces;
using SydaVio.Libs.Input;
using SydaVio.Main.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.Main.Services;
using SydaVio.Services;
using SydaVio.UI;
using SydaVio.Core;
using SydaVio.Components.FX;
using UnityEngine;
using UnityEngine.EventSystems;
using SydaVio.UI.UISystem.Gadgets;
using SydaVio.BTrees;
using SydaVio.Main.AI.Custom.Mech;
using SydaVio.Main.AI.Following;
using SydaVio.UI.UISystem.HeroWindow;
using Action = SydaVio.Components.ControlSystem.ActionMachine.BaseAction;
using SydaVio;


namespace SydaVio.Components.ControlSystem
{
    public class PlayerController : BaseComponent, IInteractable
    {
        /// <summary>
        /// Holds every queued player action; its default action is idle for player control or the
        /// behaviour tree in AI mode.
        /// </summary>
        public CharacterActionMachine actionMachine;
        public bool aiFollowMode = true;
        /// <summary>
        /// Lock only stops the input handlers, and the machine keeps updating; a positive lockTime
        /// stops both until it counts down to zero.
        /// </summary>
        public bool Lock = false;
        public float lockTime = 0;

        /// <summary>
        /// isUnderwater is the current swimming state, while isUnderwaterTrigger only means a
        /// Water-layer trigger was touched since the last OnFixedUpdate, which resets it.
        /// </summary>
        public bool isUnderwater = false;
        public bool isUnderwaterTrigger = false;
        public Collider waterCollider = null;

        /// <summary>
        /// The current nearby list plus the previous pass's copy, compared in SearchingThings to
        /// switch highlights only for entities that entered or left.
        /// </summary>
        public List<GameEntity> interactiveThingsAround = new List<GameEntity>();
        public List<GameEntity> tmpInteractiveThingsAround = new List<GameEntity>();

        /// <summary>
        /// Limits SearchingThings to one full pass every 0.1 seconds.
        /// </summary>
        private float raycastScreenTimer = 0f;

        /// <summary>
        /// The entity whose prompt is shown, and the one Interact uses.
        /// </summary>
        private GameEntity currentLabelEntity = null;
        private UIMouseUnderLabel mouseLabel = null;
        private CharacterEntity character = null;

		/// <summary>
		/// SwitchAI swaps between these two as the machine's default action.
		/// </summary>
		private Action defaultAction;
		private Action behaviourAction;

		public bool isAiMode;

	    /// <summary>
	    /// Drives picking up takeable entities; Interact hands it the target.
	    /// </summary>
	    private PlayerActionTakeAroundAction playerActionTakeAround;
		
	    /// <summary>
	    /// reloadingTimeout counts down in RangeAttack; reloaded records whether the bullet model
	    /// for the next shot has been spawned.
	    /// </summary>
	    private float reloadingTimeout = 0;
	    private bool reloaded = false;

        /// <summary>
        /// Seconds that attack has been held while overdrive is available, reset on any frame that
        /// fails the check.
        /// </summary>
        private float pressAttackKeyTime = 0;

        public override void Awake()
        {
            base.Awake();

            // Behaviour used in AI mode, with the attack sequence listed before following the
            // hero.
            var mainNodeMecha = new BTRequestSelector(
                Entity,
                new AI_MechAttackSequence(Entity),				
				new AI_MechFollowingHero(Entity)
            );

            var mechaBehaviour = new BTree(Entity, mainNodeMecha);


			defaultAction = new PlayerActionIdle(gameObject);
			behaviourAction = new MobActionBehaviour(gameObject, mechaBehaviour);
			// default action

			actionMachine = new CharacterActionMachine(defaultAction);

            raycastScreenTimer = 0f;
            currentLabelEntity = null;
            // The prompt label is a shared UI service, hidden until SearchingThings finds a
            // target.
            mouseLabel = GameController.Service<UIMouseUnderLabel>();
            mouseLabel.Hide();
            this.character = GetComponent<CharacterEntity>();

	        playerActionTakeAround = new PlayerActionTakeAroundAction(Entity);
        }

        /// <summary>
        /// Compares names exactly and case-sensitively; with no current action it returns false.
        /// </summary>
        public bool IsMoving()
        {
            var action = actionMachine.GetCurrentAction();	
            if (action != null)
            {
                return action.name == "move" || action.name == "Jump" || action.name == "hit";
            }

            return false;
        }

        public bool IsIdle()
        {
            var action = actionMachine.GetCurrentAction();	
            if (action != null)
            {
                return action.name == "idle";
            }

            return false;
        }

        /// <summary>
        /// Leaving water also drops the collider, which is only read again after OnTriggerStay sets
        /// both fields.
        /// </summary>
        public void SetUnderwater(bool flag)
        {
            isUnderwater = flag;
            if (!flag)
            {
                waterCollider = null;
            }
        }

        public virtual void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
        {
	        if (state == HealthComponent.HEALTH_STATE.STATE_DEATH)
	        {
		        actionMachine.Flush();
	        }
        }

        public bool IsMoveKeyPressed()
        {
            return InputService.adaptiveControll.IsMove();
        }

        public bool WasMoveKeyPressed()
        {
            return InputService.adaptiveControll.WasMove();
        }

        /// <summary>
        /// Water handling runs only for character classes below 2, but the trigger flag is cleared
        /// for every class at the end.
        /// </summary>
        public override void OnFixedUpdate()
        {
            actionMachine.FixedUpdate();
            if (character.characterClass < 2)
            {
                // Ignores the trigger while not yet swimming if the water surface is below a
                // quarter of the body height above the feet. Example: height 2, y 10, surface 10.3
                // is under 10.5, so no swimming starts.
                if (isUnderwaterTrigger && !isUnderwater && waterCollider.transform.position.y < transform.position.y + Entity.height / 4)
                {
                    isUnderwaterTrigger = false;
                }

                // While swimming, being within a fifth of the height of the world height at this
                // spot counts as leaving the water. Example: height 2 gives a 0.4 band.
                if (isUnderwater && isUnderwaterTrigger && Mathf.Abs(transform.position.y - GameController.instance.worldFacade.GetHeight(transform.position)) < Entity.height / 5)
                {
                    isUnderwaterTrigger = false;
                }

                if (isUnderwaterTrigger && !isUnderwater)
                {
                    SetUnderwater(true);
                    actionMachine.PushAction(new PlayerActionSwimming(gameObject, waterCollider));
                }
                else if (!isUnderwaterTrigger && isUnderwater)
                {
                    SetUnderwater(false);
                    actionMachine.Flush();
                }
            }

            // OnTriggerStay must set the flag again before the next step; otherwise the character
            // counts as out of water and swimming ends.
            isUnderwaterTrigger = false;
        }

        /// <summary>
        /// Raycasts from the mouse position. The hit must be interactable or takeable and have no
        /// text over it. A character of class above 0 also rejects entities whose enviromentClass
        /// config is 0; a missing value counts as 1.
        /// </summary>
        public GameEntity GetInteractEntityUnderMouse()
        {	
			GameObject obj = RaycastHelper.RaycastTargetEntity(Input.mousePosition);
			int characterClass = (Entity as CharacterEntity).characterClass;

	        if (obj != null)
	        {
				var entity  = obj.GetGameEntity();
				if ((InteractionHelper.IsInteractable(entity) || InteractionHelper.IsTakeable(entity)) && 
                    !GameController.Service<TextOverCharacterService>().IsHaveForEntity(entity))

				{
					if(characterClass > 0 && entity.config.GetInt("enviromentClass", 1) == 0)
					{
						return null;	
					}	
		                return entity;	
					
				}
	        }

	        return null;
        }

        public List<GameEntity> GetInteractiveThingsAround(float radius)
        {
            var direction = transform.forward;
            var entities = RaycastHelper.GetEntitiesInRadius(transform.position, radius)
                .Where(x => (InteractionHelper.IsInteractable(x) || InteractionHelper.IsTakeable(x)) && 
                    !GameController.Service<TextOverCharacterService>().IsHaveForEntity(x));
            // Ranks by facing plus closeness. The dot product gives -1 to 1, and 1 -
            // distance/radius adds up to 1. Example: radius 4, an entity straight ahead at 2
            // scores 1 + 0.5 = 1.5, and one behind at 1 scores -1 + 0.75 = -0.25.
            entities = entities.OrderByDescending(x =>
            {
                var dot = Vector3.Dot(direction.normalized, (x.transform.position - transform.position).normalized);
                dot += 1 - Vector3.Distance(x.transform.position, transform.position) / radius;
                return dot;
            });

            var result = new List<GameEntity>();
			
			int characterClass = (Entity as CharacterEntity).characterClass;

			
		    // The query is only evaluated here, and the same enviromentClass rule as the mouse
		    // pick drops entities for classes above 0 while keeping the ranked order.
		    foreach (var entity in entities)
		    {
				bool result2 = false;
				if(characterClass > 0)
				{
					result2 = entity.config.GetInt("enviromentClass", 1) == 0;
				}
				if(!result2)
				{
					result.Add(entity);
				}
		    }

            return result;
        }

        public override void OnUpdate()
        {
			{
				// Runs before the gear check, so a pickup in progress keeps updating while the
				// gear screen is open.
				if(playerActionTakeAround != null)
				{
					playerActionTakeAround.Update();
				}
			}

            // With character gear open the machine is not updated at all this frame.
            if (GameController.instance.playerEntity.playerManager.characterGearEnabled == true) {
                return;
            }

            if (lockTime > 0)
            {
                lockTime -= Time.deltaTime;
            }
	        else
	        {
		        // The handler order matters: SearchingThings sets currentLabelEntity before
		        // Interact reads it in the same frame.
		        if (character.isActive && !Lock)
		        {
			        SpellCursor.ChangeCursorPositionUpdate();
			        CheckOverdrive();
			        SearchingThings();
			        Interact();
			        Move();
			        Attack();
			        RangeAttack();
			        EnterMech();
		        }

		        actionMachine.Update();
	        }
        }

        public string[] GetActionsString()
        {
            return actionMachine.GetAllActions().Select(x => x.name).ToArray();
        }

        /// <summary>
        /// Overdrive needs a full, inactive rage collector. Attack or strong attack must be held
        /// outside grenade mode, the current slot must not be named "Hero", and there must be no
        /// push, stun or pending spell event.
        /// </summary>
        public void CheckOverdrive()
        {
            bool checkOverride = false;
	        if (GameController.Service<RageCollector>().IsFull() && !GameController.Service<RageCollector>().IsOverdrive())
	        {
		        var grenade = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<GrenadeModeVisualizer>();
		        bool startPressAttack = (InputService.adaptiveControll.IsAttack() ||InputService.adaptiveControll.IsStrongAttack()) && !grenade.isStart;
		        if (startPressAttack)
		        {
			        var slot = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(-1);
			        if(slot.name != "Hero") 
			        {
				        var sp = GameController.instance.serviceManager.GetService<SpellSystemService>().currentEvent == SpellSlot.UseSpellResult.None;
				        if (!actionMachine.IsActionExists("push") && !actionMachine.IsActionExists("stun") && sp)
				        {
					        checkOverride = true;
				        }
			        }	
		        }
	        }
	        if (checkOverride)
	        {
				pressAttackKeyTime += Time.deltaTime;
				// The hold must last over 0.6 s of consecutive passing frames, about 37 frames at
				// 60 fps. StartOverdrive is then called every frame until IsOverdrive turns true
				// and the check fails.
				if (pressAttackKeyTime > 0.6f)
				{
					GameController.Service<RageCollector>().StartOverdrive();
				}
	        }
            else
            {
                pressAttackKeyTime = 0;
            }
        }

        /// <summary>
        /// On the enter-mech input, enters the first other active slot that is enabled, alive and
        /// closer than enter_mech_radius, which defaults to 5.
        /// </summary>
        public void EnterMech()
        {
            if (character.characterClass < 2)
            {
                if (InputService.adaptiveControll.EnterMech())
                {
                    var slots = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetActiveSlots(false);
                    for (int i = 0; i < slots.Length; i++)
                    {
                        if (slots[i] != character)
                        {
                            if (slots[i].IsEnabled() && !slots[i].isDeath)
                            {
                                if (Vector3.Distance(slots[i].transform.position, character.transform.position) < character.config.GetFloat("enter_mech_radius", 5f))
                                {
                                    GameController.instance.playerEntity.GetComponent<PlayerManager>().EnterMech(slots[i]);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void SearchingThings()
        {
            raycastScreenTimer -= Time.deltaTime;
            // Also skipped entirely while a take or interact action is queued, so the target
            // cannot change under it.
            if (raycastScreenTimer < 0 && !actionMachine.IsActionExists("take") && !actionMachine.IsActionExists("interact"))
            {
                raycastScreenTimer = 0.1f;

                var prevLabelEntity = currentLabelEntity;
                currentLabelEntity = null;
				
                // With mouse and keyboard the hovered entity wins; on gamepad only the nearest
                // ranked entity is used.
                if(!GameController.instance.inputService.IsGamepad()) currentLabelEntity = GetInteractEntityUnderMouse();
				
	            var interactDistance = Entity.config.GetFloat("take_distance", 0f);
	            // The search radius is never under 4, even when take_distance is missing or
	            // smaller.
	            if (interactDistance < 4) interactDistance = 4;

                // Keeps the old list before refreshing so the two loops below can diff them.
                tmpInteractiveThingsAround.Clear();
                tmpInteractiveThingsAround.AddRange(interactiveThingsAround);

                interactiveThingsAround.Clear();
				interactiveThingsAround.AddRange(GetInteractiveThingsAround(interactDistance));

                if (currentLabelEntity == null && interactiveThingsAround.Count > 0)
                {
                    // Takes the best-ranked entity without overhead text, since the list is
                    // already sorted by facing and distance.
                    for (int j = 0; j < interactiveThingsAround.Count; j++)
                    {
                        if (!GameController.Service<TextOverCharacterService>().IsHaveForEntity(interactiveThingsAround[j]))
                        {
                            currentLabelEntity = interactiveThingsAround[j];
                            break;
                        }
                    }
				}

                // Entities that left the radius lose their highlight, and new ones gain a
                // half-transparent white one; Character and NoHighlight types are never toggled.
                for (var i = 0; i < tmpInteractiveThingsAround.Count; i++)
                {
                    if (interactiveThingsAround.IndexOf(tmpInteractiveThingsAround[i]) < 0)
                    {
                        if (!tmpInteractiveThingsAround[i].CheckType("Character")
                            && !tmpInteractiveThingsAround[i].CheckType("NoHighlight"))
                        {
                            tmpInteractiveThingsAround[i].gameObject.ToggleHighlight(false, Color.white);
                        }
                    }
                }


                for (var i = 0; i < interactiveThingsAround.Count; i++)
                {
                    if (tmpInteractiveThingsAround.IndexOf(interactiveThingsAround[i]) < 0)
                    {
                        if (!interactiveThingsAround[i].CheckType("Character") 
                            && !interactiveThingsAround[i].CheckType("NoHighlight"))
                        {
                            interactiveThingsAround[i].gameObject.ToggleHighlight(true, new Color(1f, 1f, 1f, 0.5f));
                        }
                    }
                }

                if (currentLabelEntity != null)
                {
	                // No prompt is shown when the input service's layer check fails.
	                if (!GameController.instance.inputService.CheckLayer())
	                {
		                currentLabelEntity = null;
	                }
                }

                if (currentLabelEntity != null)
                {
	                Vector3 offsetView = currentLabelEntity.transform.position;
					// The label sits at half the entity height above its origin unless the entity
					// has an InteractTextPosition child.
					float yPos = offsetView.y + ((float)currentLabelEntity.height)/2;
					Transform target = currentLabelEntity.transform.FindTransformByName("InteractTextPosition");
					if(target != null) {
						yPos = target.position.y;
					}
	                // Only droppable entities with highlight materials flash: 0.3 for the new
	                // target, and 0 for the one it replaced.
	                if (currentLabelEntity.GetComponent<HighlightMaterialsComponent>() != null && currentLabelEntity is Droppable)
	                {
		                currentLabelEntity.GetComponent<HighlightMaterialsComponent>().SetFlashValue(0.3f);
	                }

	                if (prevLabelEntity != null && prevLabelEntity != currentLabelEntity)
	                {
		                if (prevLabelEntity.GetComponent<HighlightMaterialsComponent>() != null && prevLabelEntity is Droppable)
		                {
			                prevLabelEntity.GetComponent<HighlightMaterialsComponent>().SetFlashValue(0);
		                }
	                }
				    
					// Prompt text is the interact key in brackets followed by the translated label
					// from the target's IInteractable.
					mouseLabel.Show(
                        offsetView.x,
                        yPos,
                        offsetView.z,
						"[" + InputService.adaptiveControll.GetInteractKey() + "] " + TranslationsDataBase.GetString(currentLabelEntity.GetComponent<IInteractable>().GetInteractLabel(), true),
                        false);
                }
                else
                {
                    if (prevLabelEntity != null)
                    {
                        if (prevLabelEntity.GetComponent<HighlightMaterialsComponent>() != null && prevLabelEntity is Droppable)
                        {
                            prevLabelEntity.GetComponent<HighlightMaterialsComponent>().SetFlashValue(0);
                        }
                    }
	                // When the target disappears, the label is hidden on the next pass, 0.1 s
	                // later, when the previous target is null as well.
	                if (prevLabelEntity == null)
		                mouseLabel.Hide();
                }
            }
        }

        /// <summary>
        /// Returns true on any interact press, even with no target. Takeable wins over
        /// interactable, and a taken target stays as currentLabelEntity because the method returns
        /// early.
        /// </summary>
        public bool Interact()
        {
			if (InputService.adaptiveControll.IsInteract())
			{
				if (currentLabelEntity != null)
				{
                    if (currentLabelEntity.GetComponent<HighlightMaterialsComponent>() != null && currentLabelEntity is Droppable)
                    {
                        currentLabelEntity.GetComponent<HighlightMaterialsComponent>().SetFlashValue(0);
                    }
                    
					mouseLabel.Hide();

					if (InteractionHelper.IsTakeable(this.currentLabelEntity))
					{
						playerActionTakeAround.SetTarget(this.currentLabelEntity);
						return true;
					}
					else if (InteractionHelper.IsInteractable(this.currentLabelEntity))
					{
						actionMachine.PushAction(new PlayerActionInteract(
								this.Entity,
								this.currentLabelEntity));
					}

					currentLabelEntity = null;
				}
				return true;
			}

	        return false;
        }

        /// <summary>
        /// Pushes a move action only when no block is queued, the stick or keys exceed 0.2, and no
        /// move action already exists, so at most one move is queued at a time from here.
        /// </summary>
        public void Move()
        {
            if (!actionMachine.IsActionExists("block"))
            {
                if (IsMoveKeyPressed())
                {
	                if (InputService.adaptiveControll.Move().magnitude > 0.2f)
                    {
	                    if (!actionMachine.IsActionExists("move"))
	                    {
		                    actionMachine.PushAction(new PlayerActionMove(gameObject));
	                    }
                    }
                }
            }
        }

        public void Attack()
        {
            var grenade = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<GrenadeModeVisualizer>();
            // Uses the press edge of the attack inputs; grenade mode and an active Teleport effect
            // cancel the attack.
            bool wasAttack = (InputService.adaptiveControll.WasAttack()
			                  || InputService.adaptiveControll.WasStrongAttack()) && !grenade.isStart
							&& !GetComponent<DamageEffectProcessor>().IsEffectActive("Teleport");
	        if (wasAttack && !GameController.instance.inputService.IsGamepad())
	        {
		        var window = GameController.Service<UIWindowServices>().GetWindow<UIGadgetWindow>();
		        // With mouse and keyboard, a click on a gadget button is not treated as an attack.
		        if (window.GetControl<UIGadgetController>().IsGadgetClick())
		        {
			        wasAttack = false;
		        }
			}
            if (wasAttack)
            {
				var slot = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetSlot(-1);
                if(slot.name != "Hero") 
                {
                    // Zabezpiecza przed atakowaniem poprzez GUI
                    PointerEventData pointerData = new PointerEventData(EventSystem.current)
                    {
                        position = Input.mousePosition
                    };

                    var results = new List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, results);
                    var result = true;
                    for (int i = 0; i < results.Count; i++)
                    {
                        if (results[i].gameObject.CompareTag("not_clickable"))
                        {
                            result = false;
                            break;
                        }
                    }
					
					// | binds tighter than &&, so this is (gamepad | not over UI) && no spell
					// event. A gamepad skips the UI check, but a pending spell still blocks the
					// attack.
					result = GameController.instance.inputService.IsGamepad() | result && GameController.instance.serviceManager.GetService<SpellSystemService>().currentEvent == SpellSlot.UseSpellResult.None;

                    if (!actionMachine.IsActionExists("push") && !actionMachine.IsActionExists("stun") && result)
                    {
						var weapon = GetComponent<MeleeWeaponManager>().GetCurrent();
						if(weapon is MeleeWeapon) 
						{
							// Strong means the strong key is held now. A strong attack is not
							// queued while one is already queued, but normal attacks always are.
							bool strong = InputService.adaptiveControll.IsStrongAttack();
							if (!strong || !actionMachine.IsActionExists("strongattack"))
							{
								var attackAction = new PlayerActionAttack(gameObject.GetGameEntity(), strong);
								actionMachine.PushAction(attackAction);

								var qteController = GetComponent<AttackQTEController>();
								// An active QTE upgrades this attack, and the QTE is reset either
								// way.
								if (qteController.IsQTEActive())
								{
									attackAction.isImproved = true;
									qteController.ResetQTE();
								}
								else
								{
									qteController.ResetQTE();
								}
							}
						}
                    }
                }
            }
        }
			
		/// <summary>
		/// Forces a 1 s wait before the bullet model for the next shot is spawned.
		/// </summary>
		public void SetNotReloadedShootingWeapon()
		{
			reloadingTimeout = 1f;
			reloaded = false;
		}

		public void RangeAttack()
        {
			// Class 0 fires through spell slot 3 on the shoot press edge, with the fast-shoot flag
			// set. Other classes use the timed reload below.
			if(GameController.instance.playerEntity.GetCurrentCharacter().characterClass == 0)
	        {
		        bool wasShoot = InputService.adaptiveControll.WasShoot();
		        
		        if (!wasShoot) 
		        {
			        return;
		        }
		        if (actionMachine.IsActionExists("push") 
		            || actionMachine.IsActionExists("stun"))
		        {
			        return;
		        }

		        HeroRevolverShoot.IsFastShoot = true;
		        GameController.Service<SpellSystemService>().PressedSpell(3);
	        }
	        else
	        {
				// The timeout keeps counting below zero every frame, so only its sign matters
				// afterwards.
				reloadingTimeout -= Time.deltaTime;
 				if (reloadingTimeout > 0)
				{
					return;
				}

				var weapon = GetComponent<ShootWeaponManager>().GetCurrent();
				// Without a weapon, the next weapon must spawn its bullet model again.
				if(weapon == null) 
				{
					reloaded = false;
					return;
				}

				// Spawns the bullet model once per reload at bullet_place, or bullet place.
				// reloaded becomes true even when neither transform exists.
				if(!reloaded && reloadingTimeout <= 0)
				{
					var cp = GameController.instance.playerEntity.GetCurrentCharacter().transform.FindTransformByName("bullet_place");
					if(cp == null)
						cp = GameController.instance.playerEntity.GetCurrentCharacter().transform.FindTransformByName("bullet place");
					if(cp != null)
					{
						var bullet = EntityFactory.Create(weapon.config.GetString("bulletName", ""), cp, false);
						bullet.cachedTransform.localRotation = Quaternion.identity;
					}
					reloaded = true;
				}

				if(!reloaded)
				{
					return;
				}

				// Unlike class 0, this path fires while shoot is held, so shots repeat every
				// reloadingTimeout. Example: the default 2 s gives one shot per 2 s.
				bool wasShoot = InputService.adaptiveControll.IsShoot();
				if (!wasShoot) return;
				if (actionMachine.IsActionExists("attack") 
				    || actionMachine.IsActionExists("push"))
					return;
				if(actionMachine.IsActionExists("stun"))
					return;	
				if (!(weapon is ShootingWeapon)) return;

				var direction = InputService.adaptiveControll.Move();
				// With a gamepad, the character turns to the stick direction rotated by the camera
				// angle before shooting.
				if (direction.sqrMagnitude > 0 && InputService.HaveGamepad())
				{
					this.Entity.cachedTransform.rotation = Quaternion.LookRotation(direction.RotateAroundY(CameraEntity.current.angle));
				}

				actionMachine.PushAction(new PlayerActionShoot(gameObject.GetGameEntity()));
				reloadingTimeout = weapon.config.GetFloat("reloadingTimeout", 2f);
				reloaded = false;
	        }
        }

        /// <summary>
        /// The bullet entity is created before the checks below, so it is spawned even when the
        /// throw is then refused.
        /// </summary>
        public void GrenadeAttack(Vector3 target, Weapon weapon)
        {					
			if(weapon == null) 
			{
				return;
			}
			
			var cp = GameController.instance.playerEntity.GetCurrentCharacter().transform.FindTransformByName("bullet_place");
			if(cp != null)
			{								
				EntityFactory.Create(weapon.config.GetString("bulletName", ""), cp, false);
			}
										
			if (actionMachine.IsActionExists("attack") 
			    || actionMachine.IsActionExists("push"))
				return;
			if(actionMachine.IsActionExists("stun"))
				return;	
			if (!(weapon is ShootingWeapon)) return;
            actionMachine.PushAction(new PlayerActionThrow(gameObject.GetGameEntity(), target, weapon));
        }

        public void OnDeselectCharacter()
        {
            
        }

        public void OnSelectCharacter()
        {
            
        }

        public void OnRespawn()
        {
            actionMachine.Flush();
        }

        /// <summary>
        /// Events reach only the current action, not the rest of the queue.
        /// </summary>
        public void OnEvent(object data)
        {
            var action = actionMachine.GetCurrentAction();
            if (action != null)
            {
                action.OnEvent(data);
            }
        }

	    public void AddAction(SpellAction spellAction)
	    {
			actionMachine.PushAction(spellAction);
	    }

	    /// <summary>
	    /// Clears every action and stops all spells before the push is queued.
	    /// </summary>
	    public void OnPushEntity(DamageBlock damageBlock)
	    {
			actionMachine.Flush();
			GameController.Service<SpellSystemService>().StopAll();
		    actionMachine.PushAction(new MobActionPush(gameObject, damageBlock));
	    }

	    public void OnHitEffect(DamageBlock damageBlock)
	    {
		    actionMachine.PushAction(new MobActionHit(gameObject));
	    }

	    public void OnStunEffect(DamageBlock damageBlock)
	    {
		    // An ongoing push is kept and the stun is queued after it; any other state is flushed
		    // first.
		    if (actionMachine.GetCurrentAction() == null || actionMachine.GetCurrentAction().name != "push")
		    {
			    actionMachine.Flush();
		    }

		    // stun_timeout comes from the source weapon's config and defaults to 0.
		    actionMachine.PushAction(new MobActionStun(gameObject, damageBlock.sourceWeapon.config.GetFloat("stun_timeout", 0)));
		    gameObject.PlayParticles("FX_FlameMiddle");
	    }
		
		/// <summary>
		/// Same as the damage overload, but with an explicit timeout.
		/// </summary>
		public void OnStunEffect(float mTimeout)
	    {
		    if (actionMachine.GetCurrentAction() == null || actionMachine.GetCurrentAction().name != "push")
		    {
			    actionMachine.Flush();
		    }
			var timeout = mTimeout;
		    actionMachine.PushAction(new MobActionStun(gameObject, timeout));
		    gameObject.PlayParticles("FX_FlameMiddle");
	    }

        public void FlushActions()
        {
            actionMachine.Flush();
        }

		/// <summary>
		/// Flushes first so no player or AI action carries over. AI mode starts with aiFollowMode
		/// on, and returning to player control clears it.
		/// </summary>
		public void SwitchAI(bool flag)
		{
			actionMachine.Flush();
			this.isAiMode = flag;
			this.aiFollowMode = flag;
			if (flag)
			{
				actionMachine.SetDefaultAction(behaviourAction);
			}
			else
			{
				actionMachine.SetDefaultAction(defaultAction);
			}
		}
		
		/// <summary>
		/// Other characters can interact with this one only while it is AI-controlled and alive.
		/// </summary>
		bool IInteractable.IsInteractable()
		{
			return this.isAiMode && !character.isDeath;
		}

		string IInteractable.GetInteractLabel()
		{
			// Returns "_MECH_GUARD" while following and "_MECH_FOLLOW" otherwise; SearchingThings
			// translates the key.
			return this.aiFollowMode ? "_MECH_GUARD" : "_MECH_FOLLOW";
		}

		/// <summary>
		/// Toggles only the follow mode; isAiMode is unchanged. The audio event name is built from
		/// the GameObject name.
		/// </summary>
		public void OnInteract(GameEntity sourceEntity)
		{		
			Entity.cachedTransform.AudioPostEvent("Play_" + name + "_Interact");
			aiFollowMode = !aiFollowMode;
		}
		
		/// <summary>
		/// Called for each overlapping collider during physics, so the flag stays raised only while
		/// contact with the Water layer continues.
		/// </summary>
		public void OnTriggerStay(Collider collider)
		{
			if(collider.gameObject.layer == LayerMask.NameToLayer("Water"))
			{
				isUnderwaterTrigger = true;
				waterCollider = collider;
			}
		}
    }
}
