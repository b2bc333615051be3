/*
 * Runs one player-controlled character, either the hero (characterClass 0) or a mech
 * (characterClass above 0), which the player swaps between through PlayerManager slots. Awake
 * builds the config from the "heroes" section named after the game object and attaches the mover,
 * weapon managers, controller, damage, QTE and AI components. OnSelectCharacter and
 * OnDeselectCharacter then switch isEnabled, isActive and AI control as the character gains or
 * loses player control. Equipment slots 0 and 1 feed the melee and shooting weapon managers
 * through Equip, and OnUpdate polls weapon durability and keeps the body above the terrain.
 * OnDamageReceive keeps the last damage block so that OnHealthStateChanged can credit the killer.
 * On death the hero respawns and leaves a corpse holding part of the inventory, while a mech hands
 * its equipment back and is deselected; Save and Load persist equipment, gadgets and death state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Interfaces;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Components;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Components.Character;
using SydaVio.Components.Avoiding;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.Weapons;
using SydaVio.Components.General;
using SydaVio.Components.FX;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.DamageSystem;
using SydaVio.Extensions;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Camera;
using SydaVio.Achievements;
using SydaVio.Main.Components.Character.Interfaces;
using SydaVio.Services;
using SydaVio.Services.Craft;
using SydaVio.Main.Components.Character;
using SydaVio.UI.InGame;
using SydaVio.Main.AI.GroupAi;
using SydaVio.UI.InGame.Character;
using SydaVio.UI.UISystem.DeathWindow;
using SydaVio.Components.Character.Custom;
using SydaVio.Components.ControlSystem.ActionMachine.Actions;
using SydaVio.UI.UISystem.StoryWindow;

namespace SydaVio.Entities.Player
{
	public class CharacterEntity : GameEntity, IAttackable, ITerrible, IInvisible, ILevelInterface
	{
		/// <summary>
		/// Set by the death paths and ProcessDeathPenalty and cleared only by Repair. While true,
		/// FixedUpdate skips movement, IsAttackable and IsTerrible return false, and
		/// OnHealthStateChanged ignores further death states.
		/// </summary>
		public bool isDeath = false;
		/// <summary>
		/// True only between OnSelectCharacter and OnDeselectCharacter. It gates the weapon
		/// durability checks, the character panel health updates and the branch of
		/// OnHealthStateChanged for a player-controlled death.
		/// </summary>
		public bool isActive = false;
		/// <summary>
		/// When true, IsInvisible returns true whatever the base or shelter state.
		/// </summary>
		public bool selfInvisible = false;
		
		protected float deathTimeout = 0;

		/// <summary>
		/// Read from config with default 1. Value 0 takes the hero paths for death, killer tracking
		/// and tutorials, and any value above 0 takes the mech paths. Values above 1 also get a
		/// MechMakerComponent, and values below 2 get the hand container and the hero shader.
		/// </summary>
		public int characterClass = 0;

		/// <summary>
		/// Four slots each. In equipment, Equip routes slot 0 to the melee manager and slot 1 to
		/// the shooting manager; slots 2 and 3 are only stored.
		/// </summary>
		public InventoryGrid _equipment;
		public InventoryGrid _gadgets;

		public ModifierStorage modifierStorage = new ModifierStorage();

		/// <summary>
		/// Polled in OnUpdate only while isActive, and drives both weapon durability checks.
		/// </summary>
		protected Timer checkWeaponTimer = new Timer(0.5f);

		public PlayerController playerController;
		/// <summary>
		/// Overwritten on every received hit. Death handling reads it for killer credit and
		/// achievement tags and passes it on to another PlayerManager slot.
		/// </summary>
		private DamageBlock lastDamageBlock = null;

		/// <summary>
		/// Counts down by frame time in OnUpdate. When it goes below zero it is refilled from
		/// maxCheckTerrainTimeout and CheckTerrain runs.
		/// </summary>
		public float checkTerrainTimeout = 0.5f;
		public float maxCheckTerrainTimeout = 0.5f;

		/// <summary>
		/// Set by OnDeselectCharacter(true) when the character is left under AI control, and
		/// cleared on select and on death. OnHealthStateChanged captures it first, so a mech that
		/// dies while AI-driven still plays its dead effect.
		/// </summary>
		public bool isStayAlive = false;

		private MechMakerComponent mechMaker;

		/// <summary>
		/// Depth below the terrain height that triggers a snap in CheckTerrain. ProcessDeathPenalty
		/// also uses the same 0.3 as the fraction of max health taken from each mech.
		/// </summary>
		public const float c_terrain_under_threshold = 0.3f;

		public CharacterEntity()
			: base()
		{
			// Field initializized
		}
		
		public override void Awake()
		{
			base.Awake();
			
			// A new GUID is made on every Awake. UpdateSpells and the "ChangeMech" event both key
			// on it.
			GUID = Guid.NewGuid().ToString();
			config = new Main.Helpers.EntityConfig("heroes", name);
			config.AddLayer(ConfigDatabase.instance.GetSection("heroes", gameObject.name));
			__isStatic = false;

			gameObject.AddComponent<DamageEffectProcessor>();

			// The config default of 1 applies when "characterClass" is absent, which puts the
			// character on the mech paths without auto-adding a MechMakerComponent.
			characterClass = config.GetInt("characterClass", 1);

			mechMaker = gameObject.GetComponent<MechMakerComponent>();

			// An existing MechMakerComponent is kept for any class. One is only created when the
			// class is above 1 and none is attached.
			if (characterClass > 1)
			{
				if (mechMaker == null)
				{
					mechMaker = gameObject.AddComponent<MechMakerComponent>();
				}
			}

			healthComponent = gameObject.AddComponent<HealthComponent>();
			// Health is scaled by the player's level, which ILevelInterface.GetLevel reads from
			// the player entity's level manager. The player entity must therefore exist before
			// Awake.
			healthComponent.OnLevelUpdate(((ILevelInterface)this).GetLevel());
			mover = gameObject.AddComponent<CharacterMover>();
			gameObject.GetComponent<CharacterMover>().isLockBase = false;
			weaponManager = gameObject.AddComponent<MeleeWeaponManager>();
			shootWeaponManager = gameObject.AddComponent<ShootWeaponManager>();
			playerController = gameObject.AddComponent<PlayerController>();
			gameObject.AddComponent<DamageProcessor>();
			gameObject.AddComponent<DamageVisualizer>();
			gameObject.AddComponent<PossibleActionsComponent>();
			gameObject.AddComponent<HighlightMaterialsComponent>();
			gameObject.AddComponent<IntentHandler>();
			gameObject.AddComponent<IntentReceiver>();
			gameObject.AddComponent<IntentSender>();
			gameObject.AddComponent<GrenadeModeVisualizer>();
			gameObject.AddComponent<AnimationSpeedModifierComponent>();
			gameObject.AddComponent<AttackQTEController>();
			gameObject.AddComponent<InteractQTEController>();
			gameObject.AddComponent<ChangeMechComponent>();
			relationship = gameObject.AddComponent<RelationshipComponent>();
			timeManager = gameObject.AddComponent<TimeManagerComponent>();
			vision = gameObject.AddComponent<Vision>();
			gameObject.AddComponent<GroupAi>();

			SetAlwaysVisible(true);
			
			// Extra components named in the config "component" list are attached by CodeLoader in
			// list order. A null or empty list attaches nothing.
			string[] componentScriptList = config.GetStringArray("component");
			if (componentScriptList != null && componentScriptList.Length > 0)
			{
				for (int scriptIndex = 0; scriptIndex < componentScriptList.Length; scriptIndex++)
				{
					CodeLoader.instance.LoadComponent(gameObject, componentScriptList[scriptIndex]);
				}
			}
			
			_equipment = new InventoryGrid(4, "equipment");
			_gadgets = new InventoryGrid(4, "gadgets");
			// The character starts disabled and inactive, and stays that way until
			// OnSelectCharacter turns it on.
			isEnabled = false;
			isActive = false;

			animator = GetComponent<Animator>();

			// The config "defaultWeapon" (or an empty name) is equipped on the melee manager
			// before any equipment is applied. Equip and UpdateEquipment later replace it.
			weaponManager.SetWeapon(config.GetString("defaultWeapon", ""), null);
			// Default zoom for a fresh character. Load falls back to 0.4 instead when the storage
			// has no "CameraZoom" value.
			CameraZoom = 0.6f;

			if (config.GetBool("IsNeedDynamicObstacle", false))
			{
				// The pathing interval is locked around the character's radius only when the
				// config asks for a dynamic obstacle.
				cachedTransform.LockPathIntervalByRadius(true, radius, 0.5f, config.GetFloat("customPathSensitivity", 1f));
			}

			if (characterClass < 2)
			{
				gameObject.AddComponent<PlayerHandContainer>();

				Renderer[] r = GetComponentsInChildren<Renderer>();
				for (int i=0; i < r.Length; i++)
				{
					// Assigning the shader through sharedMaterial changes the material asset
					// itself, so every renderer that shares that material also gets the hero
					// shader.
					r[i].sharedMaterial.shader = Shader.Find("Goliath/Hero");
				}
			}

			// The handler expects a bool as the first event argument. True restores animator speed
			// 1, and false freezes animation at speed 0.
			GlobalEvents.AttachToEvent("TOGGLE_CHARACTER_ANIMATION", delegate(string eventName, object[] objects) {
				bool animationStatus = (bool)objects [0];
				animator.speed = animationStatus ? 1 : 0;
			});

			LoadEffects();

			if (characterClass < 2)
			{
				// Hero-class characters (below 2) turn off simple move on the mover. Higher
				// classes keep the mover's own setting.
				mover.SetUseSimpleMove(false);
			}

			var playerParticle = cachedTransform.Find("PlayerParticleCollider");
			// An existing "PlayerParticleCollider" child is reused along with its components.
			// Otherwise a new child is created, and a CapsuleCollider and ProxyCollider are added
			// to it.
			GameObject particleColliderGameObject = playerParticle == null ? new GameObject("PlayerParticleCollider") : playerParticle.gameObject;
			particleColliderGameObject.layer = LayerMask.NameToLayer ("PlayerParticleCollider");
			particleColliderGameObject.transform.parent = cachedTransform;
			particleColliderGameObject.transform.localPosition = Vector3.zero;
			
			CapsuleCollider proxyCollider = playerParticle == null ? particleColliderGameObject.AddComponent<CapsuleCollider>() : particleColliderGameObject.GetComponent<CapsuleCollider> ();
			ProxyCollider proxyColliderProxy = playerParticle == null ? particleColliderGameObject.AddComponent<ProxyCollider> () : particleColliderGameObject.GetComponent<ProxyCollider> ();

			// The proxy capsule is 1 unit in radius and 10 tall, centred on the character's
			// origin.
			proxyCollider.radius = 1f;
			proxyCollider.height = 10f;
			proxyColliderProxy.parrentGameObject = gameObject;
			
			// The entity cache is keyed by the proxy's instance ID, so a lookup from a hit on the
			// proxy collider resolves to this character.
			GameController._entityCache.Add(proxyColliderProxy.gameObject.GetInstanceID(), this);

			// Both notify windows are looked up once here. The durability checks use them on every
			// tick without a null check, so Awake must run before OnUpdate.
			weaponNotifyWindow = GameController.Service<UIWindowServices>().GetWindow<UIWeaponMeleeNotifyWindow>();
			weaponShootingNotifyWindow = GameController.Service<UIWindowServices>().GetWindow<UIWeaponShootingNotifyWindow>();
		}

		public string GetCurrentActionName()
		{
			// Returns an empty string when the action machine has no current action.
			var currentAction = playerController.actionMachine.GetCurrentAction();
			if (currentAction != null)
			{
				return currentAction.name;
			}
			return "";
		}

		public void LoadEffects()
		{
			// Each name in the config "effect" array is added to the DamageEffectProcessor in
			// order.
			string[] effects = config.GetStringArray("effect");
			for (int effectIndex = 0; effectIndex < effects.Length; effectIndex++)
			{
				GetComponent<DamageEffectProcessor>().AddEffect(effects[effectIndex]);
			}
		}

		public override bool IsNeedToUpdate()
		{
			// Adds two gates to the base check, so the character stops updating while the game is
			// paused or not yet loaded.
			return base.IsNeedToUpdate() && !GameController.isPaused && GameController.isLoaded;
		}

		public void OnInactiveUpdate()
		{
			GetComponent<DamageEffectProcessor>().OnInactiveUpdate();
		}

		override public void Start()
		{
			// Prevent base start
		}

		/// <summary>
		/// Loads the item in equipment slot idx onto the shooting weapon manager, passing a new
		/// Hashtable built from its data. An empty slot leaves the current weapon unchanged.
		/// </summary>
		public void SelectWeapon(int idx)
		{
			Item item = _equipment.GetItem(idx);
			if (item != null)
			{
				shootWeaponManager.SetWeapon(item.Name, new Hashtable(item.data));
			}
		}

		public void Equip(Item item, int idx, bool returnItem = true)
		{
			// Before the slot is replaced, its old item is returned to the inventory with its
			// count and data. This only happens when the old item has a count above zero and
			// returnItem is true.
			if ((_equipment.GetItem(idx) != null && _equipment.GetItem(idx).Count > 0) && returnItem)
			{
				GameController.Service<InventoryService>().AddItem(_equipment.GetItem(idx).Name, _equipment.GetItem(idx).Count, _equipment.GetItem(idx).data);
			}
			
			_equipment.SetItem(idx, item);

			switch (idx)
			{
				case 0: // First weapon 
					cachedTransform.AudioPostEvent("Play_" + name + "_Switch_Weapon");
					// An empty or zero-count item in slot 0 equips the hand weapon from
					// GetHandWeaponConfig. Otherwise the item's name is used with a copy of its
					// data.
					weaponManager.SetWeapon((item == null || item.Count <= 0) ? GetHandWeaponConfig() : item.Name, (item == null || item.Count <= 0) ? null : new Hashtable(item.data));
					break;
				case 1: // Second weapon
					cachedTransform.AudioPostEvent("Play_" + name + "_Switch_Weapon");
					// An empty or zero-count item in slot 1 clears the shooting weapon by passing
					// a null name.
					shootWeaponManager.SetWeapon((item == null || item.Count <= 0) ? null : item.Name, (item == null || item.Count <= 0) ? null : new Hashtable(item.data));
					break;
				case 2: // Chest Grenade
					break;
				case 3: // Drone
					break;
			}
			
			Item firstWeaponItem = _equipment.GetItem(0);
			Item secondWeaponItem = _equipment.GetItem(1);
			
			// Sends the rarity colours of slots 0 and 1 after every equip. An empty slot is sent
			// as the text "null".
			GameController.Service<AchievementService>().ProcessEvent("EQUIP_COLORS", firstWeaponItem != null ? firstWeaponItem.GetRareColor() : "null", secondWeaponItem != null ? secondWeaponItem.GetRareColor() : "null");
		}

		public void SetWeaponFromHand()
		{
			// The melee weapon is only replaced when a hand config name resolves to a non-empty
			// string.
			string handConfig = GetHandWeaponConfig();

			if (!string.IsNullOrEmpty(handConfig))
			{
				weaponManager.SetWeapon(handConfig, null);
			}
		}

		public string GetHandWeaponConfig()
		{
			// With a MechMakerComponent, the "defaultWeapon" of the hand detail for the current
			// mech type and hand type wins. Without it, or when no detail config exists, the
			// character's own "defaultWeapon" is used, and finally an empty string.
			if (mechMaker != null)
			{
				var handType = mechMaker.GetHands();
				IniSectionAccessor details = GameController.instance.serviceManager.GetService<MechDetailService>().GetConfig(mechMaker.MechType, handType, "Hand");
				
				if (details != null)
				{
					return details.GetString("defaultWeapon", config.GetString("defaultWeapon", ""));
				}
			}

			return config.GetString("defaultWeapon", "");
		}

		public void Compile()
		{
			float cmax = 0.3f;

			// Each renderer flashes after two random values between 0.1 and 0.3, picked separately
			// for each renderer, so the flashes are staggered.
			Renderer[] r = GetComponentsInChildren<Renderer>();
			for (int i=0; i < r.Length; i++)
			{
				float a = UnityEngine.Random.Range(0.1f, cmax);
				float b = UnityEngine.Random.Range(0.1f, cmax);
				GameController.Service<HighlightRendererService>().DelayFlashRenderer(r[i], a, b);
			}
		}

		public void CheckTerrain()
		{
			// Snaps the character to ground level only when it sits more than 0.3 below it. For
			// example, with ground at 5, y 4.6 is lifted to 5, but y 4.8 is left alone.
			if (cachedTransform.position.y < GameController.instance.worldFacade.GetHeight(cachedTransform.position) - c_terrain_under_threshold)
			{
				var newPostion = cachedTransform.position;
				newPostion.y = GameController.instance.worldFacade.GetHeight(cachedTransform.position);
				cachedTransform.position = newPostion;
			}
		}

		private UIWeaponMeleeNotifyWindow weaponNotifyWindow;
		private UIWeaponShootingNotifyWindow weaponShootingNotifyWindow;

		public void CheckMeleeWeaponBroken()
		{
			var dropWeapon = false;
			var currentWeaponDurability = 1f;

			if (weaponManager != null)
			{
				var currentWeapon = weaponManager.GetCurrent();
				if (currentWeapon != null)
				{
					// Durability defaults to 1, so a missing manager or weapon never counts as
					// near broken. A value of 0.2 or below counts.
					currentWeaponDurability = currentWeapon.GetBrokenAmount();
					dropWeapon = currentWeaponDurability <= 0.2f;
				}
			}

			// The window is shown or hidden on each check so it follows the near-broken state.
			if (weaponNotifyWindow.isActiveAndEnabled && !dropWeapon)
			{
				weaponNotifyWindow.SetActive(false);
			}
			else if (!weaponNotifyWindow.isActiveAndEnabled && dropWeapon)
			{
				weaponNotifyWindow.SetActive(true);
			}

			if (dropWeapon && weaponNotifyWindow.isActiveAndEnabled)
			{
				var firstWeaponEquiped = _equipment.GetItem(0);
				if (firstWeaponEquiped != null && firstWeaponEquiped.IsWeapon())
				{
					// The text shows the durability as a whole percentage, and the colour blends
					// from white to red as durability falls from 0.2 to 0. For example, 0.15 shows
					// 15 with a blend of 0.25, and 0.1 shows 10 with a blend of 0.5.
					weaponNotifyWindow.UpdateData("_WEAPON_NEAR_BROKEN".@_().Replace("{P}", ((int)(currentWeaponDurability * 100)).ToString()), Color.Lerp(Color.white, Color.red, 1f - currentWeaponDurability * 5f));
				}
			}
		}

		public void DropBrokenMeleeWeapon()
		{
			// Passes returnItem false, so the broken melee item is discarded rather than returned
			// to the inventory. Slot 0 then falls back to the hand weapon.
			Equip(Item.GetEmpty(), 0, false);
		}

		public void DropBrokenShootingWeapon()
		{
			// Passes returnItem false, so the broken shooting item is discarded and the shooting
			// weapon is cleared.
			Equip(Item.GetEmpty(), 1, false);
		}

		/// <summary>
		/// Works like CheckMeleeWeaponBroken but uses the shooting manager, its own notify window
		/// and equipment slot 1.
		/// </summary>
		public void CheckShootingWeaponBroken()
		{
			var dropWeapon = false;
			var currentWeaponDurability = 1f;

			if (shootWeaponManager != null)
			{
				var currentWeapon = shootWeaponManager.GetCurrent();
				if (currentWeapon != null)
				{
					currentWeaponDurability = currentWeapon.GetBrokenAmount();
					dropWeapon = currentWeaponDurability <= 0.2f;
				}
			}

			if (weaponShootingNotifyWindow.isActiveAndEnabled && !dropWeapon)
			{
				weaponShootingNotifyWindow.SetActive(false);
			}
			else if (!weaponShootingNotifyWindow.isActiveAndEnabled && dropWeapon)
			{
				weaponShootingNotifyWindow.SetActive(true);
			}
			
			if (dropWeapon && weaponShootingNotifyWindow.isActiveAndEnabled)
			{
				var firstWeaponEquiped = _equipment.GetItem(1);
				if (firstWeaponEquiped != null && firstWeaponEquiped.IsWeapon())
				{
					weaponShootingNotifyWindow.UpdateData("_WEAPON_NEAR_BROKEN".@_().Replace("{P}", ((int)(currentWeaponDurability * 100)).ToString()), Color.Lerp(Color.white, Color.red, 1f - currentWeaponDurability * 5f));
				}
			}
		}

		public override void OnUpdate()
		{
			if (isActive)
			{
				// The durability checks run only while this character is player-controlled, paced
				// by checkWeaponTimer.
				if (checkWeaponTimer.Tick(Time.deltaTime))
				{
					CheckMeleeWeaponBroken();
					CheckShootingWeaponBroken();
				}
			}

			// The terrain check runs whether or not the character is active, so AI-driven
			// characters are also kept above ground.
			checkTerrainTimeout -= Time.deltaTime;

			if (checkTerrainTimeout < 0)
			{
				checkTerrainTimeout = maxCheckTerrainTimeout;
				CheckTerrain();
			}
		}

		public override void FixedUpdate()
		{
			if (!isDeath)
			{
				// Prevent move while death
				base.FixedUpdate();
			}
		}
		
		/// <summary>
		/// Runs once per death: the isDeath guard stops later death states until Repair clears it.
		/// Common steps come first: killer credit for the hero, the achievement event, the death
		/// sound and stopping all spells. The flow then splits on whether the character was under
		/// player control.
		/// </summary>
		public virtual void OnHealthStateChanged(HealthComponent.HEALTH_STATE state)
		{
			if (!isDeath && state == HealthComponent.HEALTH_STATE.STATE_DEATH)
			{
				// Captured before the flag is cleared, because the AI-controlled mech branch below
				// needs the value from before this death.
				bool isTakeDeathPenalty = isStayAlive;
				isStayAlive = false;

				string mechType = "Hero";
				// The sound and achievement use "Hero" for class 0 and the mech type otherwise. A
				// mech without a MechMakerComponent gets an empty type here.
				if (characterClass > 0)
				{
					mechType = GetMechType();
				} else
				{
					if (lastDamageBlock != null && lastDamageBlock.sourceEntity != null)
					{
						GameController.instance.playerEntity.SetKiller(lastDamageBlock.sourceEntity.GUID);
					}
				}

				GameController.Service<AchievementService> ().ProcessEvent (
					"CHARACTER_DEAD",
					mechType,
					GetComponent<DamageEffectProcessor> ().GetTags (),
					GameController.instance.playerEntity.GetRoomGroup (),
					lastDamageBlock != null && lastDamageBlock.sourceEntity != null ? lastDamageBlock.sourceEntity.GetTags () : new string[0]);
				
				cachedTransform.AudioPostEvent("Play_Dead_" + mechType);
				GameController.Service<SpellSystemService>().StopAll();
				
				// Player-controlled death: the health card is hidden, effects and movement stop,
				// and components get an "OnReset" message before the hero and mech paths split.
				if (isActive)
				{
					GameController.Service<UIHealthCardManager>().HideCard(this);
					
					GetComponent<DamageEffectProcessor>().StopAllEffects();
					mover.Stop();
					gameObject.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);

					PlayerManager _PlayerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
					
					if (characterClass > 0)
					{
						isDeath = true;

						// A dead mech switches PlayerManager to slot 0. The slot returned by
						// GetSlot(-1) then receives the last damage block through "OnPushEntity".
						_PlayerManager.ChangeSlot(0, false);
						_PlayerManager.GetSlot(-1).SendMessage("OnPushEntity", lastDamageBlock, SendMessageOptions.DontRequireReceiver);
						DropMechDeath();

						GlobalEvents.Execute("MechDead");
						
						// Deselecting without stay-alive turns off AI and deactivates the game
						// object. The dead-effect and tutorial calls that follow still run
						// afterwards in the same call.
						OnDeselectCharacter(false);
						GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), new string[] { "DeadEffect" });
						GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), new string[] { "DeadEffect" });
						GameController.Service<TutorialNarrativeService>().PushCardTwice("mech_dead");
					}
					else
					{
						// A hero that is active but no longer enabled gets no further death
						// handling.
						if (isEnabled)
						{
							GameController.Service<UICharacterPanel>().SetupAmount(0);
							GetComponent<PlayerController>().actionMachine.PushAction(new PlayerActionDeath());
							CameraEntity.current.SetAnimation(new CameraDeathAnimation());
							animator.CrossFadeIfExist("Death", 0f);
						
							GlobalEvents.Execute("PlayerDead");
						
							isEnabled = false;
							
							// The "deathwindow" input frame is pushed before the fade. Inside the
							// fade callback, CreateCorpse must run before the position changes so
							// the corpse lands where the hero died. The hero and player entity are
							// then teleported to the world-provided character position at terrain
							// height, and the death window opens.
							GameController.instance.inputService.PushFrame("deathwindow");
							GameController.Service<Fader>().BlinkFade(() => {
								CreateCorpse();
								animator.PlayIfExist("Idle", -1, 0f);

								Vector2 random = GameController.instance.worldFacade.GetCharacterPosition();
								Vector3 rPosition = new Vector3(random.x, GameController.instance.worldFacade.GetHeight(random.x, random.y), random.y);
								GameController.instance.streamController.TeleportTargetTransform(GameController.instance.playerEntity.transform, rPosition.x, rPosition.y, rPosition.z);
								transform.position = rPosition;
						
								CameraEntity.current.ReturnAnimation();
						
								GameController.Service<UIWindowServices>().GetWindow<UIDeathWindow>().SetActive(true);

								GameController.Service<DayTimeService>().Reverse();
							}, 10f);

							// Returns so the hero's death flow ends here.
							return;
						}
					}
				}
				else
				{
					// Death while not under player control only affects mechs. The mech stops, is
					// marked dead, hands its equipment to the inventory and is deactivated. An
					// inactive hero gets nothing beyond the common steps.
					if (characterClass > 0)
					{
						mover.Stop ();
						isDeath = true;
						DropMechDeath ();

						GlobalEvents.Execute("MechDead");

						OnDeselectCharacter(false);
						// The dead effect plays only if the mech had been left alive under AI
						// control when it was last deselected.
						if (isTakeDeathPenalty)
						{
							GameController.Service<FXService>().AttachEffects(gameObject, config.GetString("fxBank", ""), new string[] { "DeadEffect" });
							GameController.Service<FXService>().DeattachEffects(gameObject, config.GetString("fxBank", ""), new string[] { "DeadEffect" });
						}
					}
				}
			}
		}

		public void ProcessDeathPenalty()
		{
			// The hero loses 70% of max health: with MaxAmount 100, that is 70.
			healthComponent.Decrease(healthComponent.MaxAmount * 0.7f);

			PlayerManager _PlayerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
			// Every live mech in the active slots loses 30% of its own max health, for example 60
			// of 200. A mech whose amount reaches zero or below is flagged dead directly.
			foreach (CharacterEntity mech in _PlayerManager.GetActiveSlots(false))
			{
				if (!mech.isDeath && mech.characterClass > 0)
				{
					mech.healthComponent.Decrease(mech.healthComponent.MaxAmount * c_terrain_under_threshold);
					if (mech.healthComponent.Amount <= 0)
					{
						mech.isDeath = true;
					}
				}
			}
		}

		public void CreateCorpse()
		{
			InventoryGrid _grid = GameController.Service<InventoryService>().grids["inventory"];
			InventoryGrid deathStorage = new InventoryGrid(20, "corpse");

			List<int> takenItemIdx = new List<int>();
			// Only non-empty, named, non-quest items can be taken; their slot indices are
			// collected here.
			for (int itemIndex = 0; itemIndex < _grid.Count; itemIndex++)
			{
				Item item = _grid.GetItem(itemIndex);

				if (item != null && item.Count > 0 && item.Name != null &&
					!item.IsQuest())
				{
					takenItemIdx.Add(itemIndex);
				}
			}

			// About one eligible slot in eight is taken, with at least one once there are two or
			// more. For example, 1 eligible slot takes 0, 5 take 1, and 17 take 2.
			int takenItemCount = takenItemIdx.Count / 8;
			if (takenItemIdx.Count > 1 && takenItemCount < 1) takenItemCount = 1;

			if (takenItemCount > 0)
			{
				for (int takeItemIndex = 0; takeItemIndex < takenItemCount && takenItemIdx.Count > 0; takeItemIndex++)
				{
					// Picks without replacement: the chosen index is removed from takenItemIdx so
					// the same slot cannot be taken twice.
					int inventoryIndex = UnityEngine.Random.Range(0, takenItemIdx.Count);
					Item takeItem = _grid.GetItem(takenItemIdx[inventoryIndex]);
					
					// The whole stack moves. A clone goes into the corpse grid and the full count
					// is removed from the inventory slot.
					deathStorage.AddItem(takeItem.Clone());
					_grid.RemoveFromSlot(takenItemIdx[inventoryIndex], takeItem.Count);
					takenItemIdx.RemoveAt(inventoryIndex);
				}
			}

			Hashtable mData = new Hashtable();

			int money = GameController.Service<Services.Money.MoneyService>().GetMoney();
			// The integer Random.Range excludes its upper bound, so with 100 money the corpse
			// takes 0 to 19. Under 10 money, the bound is at most 1 and nothing is taken.
			money = UnityEngine.Random.Range(0, money / 5);
			
			if (money > 0)
			{
				GameController.Service<Services.Money.MoneyService>().Decrease(money);
				deathStorage.AddItem(new Item("coin", money, null));
			}
			
			// On top of any money taken, 2 to 4 coins are always added, because the upper bound 5
			// is excluded.
			deathStorage.AddItem(new Item("coin", UnityEngine.Random.Range(2, 5), null));

			deathStorage.Save(mData);

			// The corpse grid, 20 slots, is saved into a Hashtable and passed as "grid" to the
			// spawned CorpseEntity at the death position.
			EntityFactory.CreateInWorld("CorpseEntity", transform.position, new Hashtable{{"grid", mData}});
		}

		public void DropMechDeath()
		{
			for (int i = 0; i < _equipment.Count;i++)
			{
				Item loss = _equipment.GetItem(i);
				
				if (loss != null && !string.IsNullOrEmpty(loss.Name) && loss.Count > 0)
				{
					// Each named item with a positive count moves to the "inventory" grid.
					// Equip(null, i, false) then clears the slot without adding the item a second
					// time, and resets the slot's weapon manager.
					GameController.Service<InventoryService>().AddItem(loss, "inventory");
					Equip(null, i, false);
				}
			}
		}

		/// <summary>
		/// Rolls item drops at the death position. Each required item of the recipe found under
		/// this character's name is rolled separately, as is each equipment slot. Equipment is
		/// dropped but not cleared from the slots.
		/// </summary>
		public void DropDeath()
		{
			CraftRecipe recipe = GameController.Service<Services.Craft.CraftService>().FindRecipe(name);
			if (recipe != null)
			{
				Item[] _rItems = recipe.GetRequireItems();
				for (int i = 0; i < _rItems.Length; i++)
				{
					// "drop_recipe_chance_per_item" defaults to 90 and is passed to
					// MathfHelper.Chance once per required item.
					if (MathfHelper.Chance(config.GetInt("drop_recipe_chance_per_item", 90)))
					{
						GameController.Service<Entities.Drop.DropManager>().DropItem(_rItems[i].Name, _rItems[i].Count, _rItems[i].data, transform.position,  GameController.instance.playerEntity);
					}
				}
			}
			
			for (int i = 0; i < _equipment.Count;i++)
			{
				Item loss = _equipment.GetItem(i);
				
				// Rolled for every slot, empty ones too. An item whose "items" config section sets
				// "always_drop_death" drops whatever the roll.
				var dropItem = MathfHelper.Chance(config.GetInt("drop_equip_chance_per_item", 90));
				
				if (loss != null && !string.IsNullOrEmpty(loss.Name))
				{
					dropItem |= ConfigDatabase.instance.GetSection("items", loss.Name).GetBool("always_drop_death", false);
				}
				
				if (loss != null && !string.IsNullOrEmpty(loss.Name) && loss.Count > 0 && dropItem)
				{
					GameController.Service<Entities.Drop.DropManager>().DropItem(loss.Name, loss.Count, loss.data, transform.position, GameController.instance.playerEntity);
				}
			}
		}

		public void UpdateSpells()
		{
			// Spells are registered under this character's GUID, so they follow the GUID made in
			// Awake.
			string[] spellList = config.GetStringArray ("spellName");
			int[] spellLevel = config.GetIntArray ("spellLevel");

			GameController.Service<SpellSystemService>().SetupSpells(spellList, spellLevel, GUID);
		}

		public static string ON_SELECT_CHARACTER = "ON_SELECT_CHARACTER";
		public static string ON_DESELECT_CHARACTER = "ON_DESELECT_CHARACTER";
		
		[HideInInspector]
		public float CameraZoom;

		/// <summary>
		/// Hands player control to this character. It resets stay-alive, updates the rage bar,
		/// depth-of-field height, camera and character panel, registers spells and turns on
		/// isEnabled and isActive with AI off. Mech set effects and the delayed custom mech hook
		/// come last.
		/// </summary>
		public void OnSelectCharacter()
		{
			isStayAlive = false;
			GlobalEvents.Execute(ON_SELECT_CHARACTER, gameObject);

			SydaVio.Components.ShaderManagerComponent.ShaderManagerComponent _ShaderManagerComponent = gameObject.GetComponent<SydaVio.Components.ShaderManagerComponent.ShaderManagerComponent>();
			if (_ShaderManagerComponent != null)
			{
				_ShaderManagerComponent.SelectCharacter();
			}

			GameController.Service<UIRageBar>().SetVisible(characterClass > 0);

			// Mechs (class above 0) get depth-of-field height 2, the hero gets 1.
			GameController.instance.playerEntity.dofHeight = characterClass > 0 ? 2 : 1;

			CameraEntity.current.ReturnAnimation();

			GameController.Service<UICharacterPanel>().SetupIcon(config.GetString("cpanel_icon", ""));
			GameController.Service<UICharacterPanel>().SetupAmount(GetComponent<HealthComponent>().GetPercentAmount());
			GameController.Service<UICharacterPanel>().ClearBafs();

			UpdateSpells();

			isEnabled = true;
			isActive = true;

			GetComponent<PlayerController>().SwitchAI(false);

			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("EQUIP", new string[] { gameObject.name });

			mover.ResetStopTime();

			MechMakerComponent mechMaker = GetComponent<MechMakerComponent>();
			if (mechMaker != null)
			{
				// Set effects from the mech maker are added on every selection, after the panel
				// buffs were cleared above.
				string[] effects = mechMaker.GetSetEffects();
				foreach (string s in effects)
				{
					GetComponent<DamageEffectProcessor>().AddEffect(s);
				}
			}

			GetComponent<DamageEffectProcessor>().RefreshIcons();

			GlobalEvents.Execute("ChangeMech", GUID);

			// Runs on GameController rather than on this object, so the coroutine keeps running
			// even if this object is deactivated during the wait.
			GameController.instance.StartCoroutine(AddNozzle(gameObject));

			// The mech tutorial card is pushed only once the player level is above 3.
			if (characterClass > 0 && GameController.instance.playerEntity.levelManager.GetLevel() > 3)
			{
				GameController.Service<TutorialNarrativeService>().PushCardTwice("level_4_mech");
			}
		}

		private IEnumerator AddNozzle(GameObject mGameObject)
		{
			// After 2 seconds the ICustomMech component, if there is one, gets OnSelection.
			yield return new WaitForSeconds(2f);
			ICustomMech iCustomMech = GetComponent<ICustomMech>();
			if (iCustomMech != null)
			{
				iCustomMech.OnSelection();
			}
		}

		/// <summary>
		/// Ends player control. Sensors, rage, QTE, health buffs and queued actions are cleared
		/// either way. With stayAlive true the character stays in the scene under AI; otherwise AI
		/// is off, isEnabled is cleared and the game object is deactivated.
		/// </summary>
		public void OnDeselectCharacter(bool stayAlive = false)
		{
			// Stored so that a later death while AI-driven knows to play the dead effect.
			isStayAlive = stayAlive;

			GameController.Service<BodySensorService>().HideSensor();
			GlobalEvents.Execute(ON_DESELECT_CHARACTER, gameObject);
			GameController.Service<RageCollector>().Clear();
			GetComponent<AttackQTEController>().ResetQTE();
			
			SydaVio.Components.ShaderManagerComponent.ShaderManagerComponent _ShaderManagerComponent = gameObject.GetComponent<SydaVio.Components.ShaderManagerComponent.ShaderManagerComponent>();
			if (_ShaderManagerComponent != null)
			{
				_ShaderManagerComponent.DeselectCharacter();
			}
			
			healthComponent.RemoveBufAmount();

			GetComponent<PlayerController>().FlushActions();

			GameController.Service<RageCollector>().SetValue(0);

			if (stayAlive)
			{
				GetComponent<PlayerController>().SwitchAI(true);
			}
			else
			{
				GetComponent<PlayerController>().SwitchAI(false);
				isEnabled = false;
				gameObject.SetActive(false);
			}

			isActive = false;
			GameController.Service<UIHealthCardManager>().HideCard(this);

			ICustomMech iCustomMech = GetComponent<ICustomMech>();
			if (iCustomMech != null)
			{
				iCustomMech.OnDeselection();
				Debug.Log("OnDeselection: " + name);
			}

			GetComponent<ChangeMechComponent>().OnVisualizeDeselection();
		}

		public void OnHealthChanged(float Amount)
		{
			// Only the character under player control updates the panel and sends
			// "PlayerHealthChanged".
			if (isActive)
			{
				GameController.Service<UICharacterPanel>().SetupAmount(GetComponent<HealthComponent>().GetPercentAmount());
				GlobalEvents.Execute("PlayerHealthChanged");
			}
		}

		public void SetTimer(string mName, float value)
		{
			// The time manager is given the handler by its string name "TimerHandler", so that
			// string must keep matching the method name.
			timeManager.Add("TimerHandler", value, mName, "extended");
		}

		public void TimerHandler(TimerResult tResult) 
		{
			// Once time runs out the timer is flagged complete and the spell system gets 0.
			// Otherwise it gets the remaining time.
			if (tResult.timeLeft <= 0)
			{
				tResult.complete = true;
				GameController.Service<SpellSystemService>().TimerUpdate(name, tResult.name, 0);
			}
			else
			{
				GameController.Service<SpellSystemService>().TimerUpdate(name, tResult.name, tResult.timeLeft);
			}
		}

		/// <summary>
		/// Not attackable while disabled, dead, self-paused or controller-locked, by another
		/// CharacterEntity, or from more than 10 units of height away. For example, y 3 against an
		/// attacker at y 15 gives 12 and is refused.
		/// </summary>
		bool IAttackable.IsAttackable(GameEntity byEntity=null)
		{
			bool isHeightDifferenceAcceptable = true;
			if (byEntity != null)
			{
				float heightDifference = Mathf.Abs(cachedTransform.position.y - byEntity.cachedTransform.position.y);
				isHeightDifferenceAcceptable = heightDifference <= 10f;
			}
			return isEnabled && !isDeath && !pausedSelf && !(byEntity is CharacterEntity) && isHeightDifferenceAcceptable && !playerController.Lock;
		}
		
		bool ITerrible.IsTerrible()
		{
			// Counts as terrible only while enabled, alive and stopped for less than
			// "terribleStopTime", which defaults to 10.
			return isEnabled && !isDeath && mover.GetStopTime() < config.GetFloat("terribleStopTime", 10);
		}

		public void OnDamageReceive(DamageBlock damageBlock)
		{
			// The camera blink, event and achievement fire only for the controlled character, and
			// only when resistance-adjusted damage is above zero. An uncontrolled living character
			// shows its health card instead.
			if (isActive)
			{
				if (damageBlock.GetSummaryResistanceDamage() > 0)
				{
					CameraDamage.current.Blink();
					GlobalEvents.Execute("PlayerGetDamage");
					GameController.Service<AchievementService>().ProcessEvent("CHARACTER_DAMAGED");
				}
			}
			else if (!isDeath)
			{
				GameController.Service<UIHealthCardManager>().GetCard(this).Show(10f);
			}

			if (damageBlock.GetSourceEntity() is EnemyEntity)
			{
				GameController.Service<UIHealthCardManager>().GetCard(damageBlock.GetSourceEntity()).Show(10f);

				// An enemy hit on the hero pushes the mech-select tutorial when more than one
				// active slot exists, and the spells tutorial otherwise.
				if (characterClass == 0)
				{
					if (GameController.instance.playerEntity.playerManager.GetActiveSlotsCount(true) > 1)
					{
						GameController.Service<TutorialNarrativeService>().PushCardTwice("mech_select");
					}
					else
					{
						GameController.Service<TutorialNarrativeService>().PushCardTwice("hero_spells");
					}
				}
			}

			// Stored for every hit, so on death the most recent hit decides killer credit.
			lastDamageBlock = damageBlock;

			// A non-friend source becomes an enemy target, and nearby configured friends are asked
			// to help against it.
			if (!IsFriend(damageBlock.GetSourceEntity()))
			{
				AddTarget(damageBlock.GetSourceEntity());
				CallFriendsAgainst(damageBlock.GetSourceEntity());
			}
		}

		public void OnHitMinimal(DamageBlock damageBlock)
		{
			if (config.GetBool("hitMinimalEnabled", false))
			{
				animator.PlayIfExist("Hit", config.GetInt("hitMinimalLayer", 1), 0f);
			}
		}

		#region header

		public override void AddTarget(GameEntity gameEntity)
		{
			// Only EnemyEntity targets start battle music and the battle timeout. Every target is
			// recorded under the "enemy" category.
			if (gameEntity is EnemyEntity)
			{
				GameController.instance.serviceManager.GetService<MusicService>().StartState("battle", 8f);
				GameController.instance.playerEntity.SetBattleTimeout();
			}
			relationship.AddTarget (gameEntity, "enemy");
		}

		public void OnDamageSended(DamageBlock damageBlock)
		{
			// Every damage sent is forwarded to the player entity first.
			GameController.instance.playerEntity.SendMessage("OnDamageSended", damageBlock, SendMessageOptions.DontRequireReceiver);
			
			for (int damageIndex = 0; damageIndex < damageBlock.GetDamageCount(); damageIndex++)
			{
				Damage damage = damageBlock.GetDamage(damageIndex);
				if (damage.GetResistanceDamage() > 0)
				{
					// Each damage with positive resistance damage adds its rounded value to a
					// counter named by its upper-cased type. For example, a "fire" damage of 12.6
					// adds 13 to DAMAGE_SENDED_TYPE_FIRE.
					GameController.Service<AchievementService>().IncreaseRealtimeCounter("DAMAGE_SENDED_TYPE_" + damage.damageType.ToUpper(), Mathf.RoundToInt( damage.GetResistanceDamage() ));
				}
			}

			if (damageBlock.IsContainInstantEffect("critical"))
			{
				GameController.Service<AchievementService>().ProcessEvent("CHARACTER_CRITICAL_PUNCH");
			}
		}
		#endregion

		public override void Save(SpaceStorage storage)
		{
			base.Save(storage);

			storage.SetFloat("CameraZoom", CameraZoom);
			storage.SetBool("isDeath", isDeath);
			storage.SetBool("isStayAlive", isStayAlive);

			// Only the name and data of equipment slots 0 to 3 are saved, and only when the count
			// is above zero. Empty slots write no keys.
			for (int i = 0; i < 4; i++)
			{
				Item iE = _equipment.GetItem(i);
				if (iE != null && iE.Count > 0)
				{
					storage.SetString("item_" + i, iE.Name);
					storage.SetObject("data_" + i, iE.data);
				}
			}

			// Gadgets are written straight into the raw storage table next to the other keys.
			_gadgets.Save(storage._storage);
		}

		public override void Load(SpaceStorage storage)
		{
			// The config is rebuilt with the saved storage table, then the "heroes" section is
			// layered on if it exists, then any scatter data.
			config = new Main.Helpers.EntityConfig("heroes", name, storage._storage);
			IniSectionAccessor heroSection = ConfigDatabase.instance.GetSection("heroes", name);
			if (heroSection != null)
			{
				config.AddLayer(heroSection);
			}

			Hashtable scatterData = storage.GetObject("scatterData") as Hashtable;

			if (scatterData != null) 
			{
				StringHashtableAccessor sd = new StringHashtableAccessor (scatterData);
				config.AddLayer(sd);

				if(scatterData.ContainsKey("scale"))
				{
					// A "scale" entry in the scatter data is parsed from a string into the local
					// scale.
					transform.localScale = (scatterData["scale"] as string).GetFromString ();
				}
			}

			// Set before base.Load runs, so the flag is already visible during the base load.
			AlreadyLoadConfig = true;

			base.Load(storage);
			
			CameraZoom = storage.GetFloat("CameraZoom", 0.4f);

			for (int i = 0; i < 4; i++)
			{
				string eName = storage.GetString("item_" + i, "");
				Hashtable data = (Hashtable)storage.GetObject("data_" + i);
				if (!string.IsNullOrEmpty(eName))
				{
					// Counts are not saved, so every restored equipment item comes back with a
					// count of 1.
					_equipment.SetItem(i, new Item(eName, 1, data));
				}
			}

			_gadgets.Load(storage._storage);
			// Death and stay-alive state are restored last, after equipment and gadgets.
			isDeath = storage.GetBool("isDeath", false);
			isStayAlive = storage.GetBool(("isStayAlive"), false);
		}

		public override void OnAnimationEvent(string data)
		{
			base.OnAnimationEvent(data);
			
			// Adds a "shakecamera" animation event on top of the base handling.
			if (data == "shakecamera") 
			{
				CameraEntity.current.Shake();
			}
		}

		public void OnFootStep(string param)
		{
			if (!isEnabled) return;

			// param names a foot transform under this character. The step service is called only
			// if that transform is found and active, but the footstep sound plays either way on
			// the player entity.
			var feetBounds = transform.AdvancedFind(param);
			
			if (feetBounds != null && feetBounds.gameObject.activeSelf)
			{
				GameController.Service<StepService>().OnFootStep(this, feetBounds.position, param);
			}

			GameController.instance.playerEntity.transform.AudioPostEvent("Play_" + GetSoundKey() + "_FS");
		}

		public void OnStun(string param)
		{
			if (!isEnabled) return;

			if (!string.IsNullOrEmpty(param))
			{
				// The stun effect attaches at twice the character's height, rotated -90 degrees
				// about X. An empty param attaches nothing.
				Services.FXManager.current.AttachFX(param, transform, new Vector3(0, height * 2f, 0f), animator.GetCurrentAnimatorClipInfo(0).Length, Quaternion.Euler(-90f, 0f, 0f));
			}
		}

		public void CallFriendsAgainst(GameEntity target)
		{
			string[] target_type = config.GetStringArray("friend");
			// Entities of the types in the config "friend" array within "supportRadius" (default
			// 30) each get "OnFriendCallingHelp" with the target.
			GameEntity[] entities = transform.position.GetEntitiesInRadiusByTypes(target_type, config.GetFloat("supportRadius", 30f));

			foreach (GameEntity e in entities)
			{
				e.SendMessage("OnFriendCallingHelp", target, (SendMessageOptions.DontRequireReceiver));
			}
		}

		#region IInvisible

		public bool IsInvisible()
		{
			// The double negation reduces to: invisible if selfInvisible, or the player is on
			// base, or any shelter is around the player entity.
			return !(!selfInvisible && !GameController.Service<PlayerBaseService>().IsPlayerOnBase()) || GameController.instance.playerEntity.IsAnyShelterAround();
		}

		#endregion

		#region IActionable

		public string[] GetActionsString()
		{
			return GetComponent<PlayerController>().GetActionsString();
		}

		#endregion

		#region IDescriptable

		public string GetName()
		{
			return config.GetString("infoName", "");
		}

		/// <summary>
		/// Builds a tooltip from the four detail sections (body, head, hand, leg) of the current
		/// mech. Without a MechMakerComponent it returns an empty string.
		/// </summary>
		public string GetDescription()
		{
			if (mechMaker != null)
			{
				string type = mechMaker.MechType;

				IniSectionAccessor[] details = {
					ConfigDatabase.instance.GetSection("details", type + "_" + mechMaker.GetBody() + "_Body"),
					ConfigDatabase.instance.GetSection("details", type + "_" + mechMaker.GetHead() + "_Head"),
					ConfigDatabase.instance.GetSection("details", type + "_" + mechMaker.GetHands() + "_Hand"),
					ConfigDatabase.instance.GetSection("details", type + "_" + mechMaker.GetLegs() + "_Leg")
				};

				List<string> split_entrys = new List<string>();

				for (int i = 0; i < details.Length; i++)
				{
					string localization = details[i].GetString("description", "").@_();
					string[] lines = localization.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
					foreach (string ls in lines)
					{
						string line = ls.Trim();
						// Lines are trimmed and deduplicated across all four details. Lines
						// starting with "#" are dropped.
						if (split_entrys.IndexOf(line) < 0)
						{
							if (!line.StartsWith("#"))
							{
								split_entrys.Add(line);
							}
						}
					}
				}

				//Move state entries at top
				split_entrys = split_entrys.OrderBy(x => x.Contains("{{") ? 0 : 1).ToList();

				string result = string.Join("\n", split_entrys.ToArray());

				result = result.TemplateAdvanced(
					s =>
					{
						// A template variable's value is its summary value (only "move_speed" has
						// one) plus the same key summed over all four details.
						float val = HandleSummaryVariable(s, type, details);
					
						foreach (IniSectionAccessor detail in details)
						{
							val += detail.GetFloat(s, 0);
						}
						
						// A fractional part above 0.1 prints one decimal; otherwise the value is
						// truncated. For example, 4.3 prints "4.3" and 4.05 prints "4".
						if (MathfHelper.Frac(val) > 0.1f)
						{
							return val.ToString("0.0");
						}
						
						return ((int)val).ToString();
					}, 
					b =>
					{
						return true;
					}
				);

				return result;
			}

			return "";
		}
		#endregion

		public PlayerManager GetPlayerManager()
		{
			// Cached on the first successful lookup. While there is no player entity it returns
			// null and tries again on the next call.
			if (playerManager == null)
			{
				if (GameController.instance.playerEntity != null)
				{
					playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
				}
			}

			return playerManager;
		}
		
		#region Implementation of IAlliable

		public override bool IsFriend(GameEntity entity)
		{
			return relationship.IsFriend(entity);
		}
		
		#endregion

		#region Implementation of IEnemyDetection
		
		public override GameEntity GetPriorityEnemy()
		{
			return relationship.GetPriorityEntity("enemy");
		}
		
		public override bool IsHaveTarget()
		{
			return relationship.IsHaveTarget("enemy");
		}
		
		public override GameEntity ScanPriorityEntity()
		{
			return relationship.ScanPriorityEntity("enemy");
		}
		
		#endregion

		#region Implementation of IFoodPriority

		public override GameEntity GetPriorityFood()
		{
			return relationship.GetPriorityFood();
		}

		#endregion

		#region Implementation of IBaitPriority

		public override GameEntity GetPriorityBait()
		{
			return relationship.GetPriorityBait();
		}

		#endregion

		#region ILevelInterface implementation

		int ILevelInterface.GetLevel()
		{
			return GameController.instance.playerEntity.levelManager.GetLevel();
		}

		#endregion
		
		private HealthComponent healthComponent;
		
		private Animator animator;

		private MeleeWeaponManager weaponManager;
		private ShootWeaponManager shootWeaponManager;
		
		private TimeManagerComponent timeManager;
		private RelationshipComponent relationship;
		private PlayerManager playerManager;

		private Vision vision;
		
		/// <summary>
		/// Only characters with a MechMakerComponent pass the call on.
		/// </summary>
		internal void OnCreateSlot()
		{
			if (mechMaker != null)
			{
				mechMaker.OnCreateSlot();
			}
		}

		/// <summary>
		/// Re-applies every non-null slot through Equip with returnItem false, which rebuilds the
		/// weapon managers from stored items without sending anything back to the inventory.
		/// </summary>
		internal void UpdateEquipment()
		{
			for (int r = 0; r < _equipment.Count; r++)
			{
				if (_equipment.GetItem(r) != null)
				{
					Equip(_equipment.GetItem(r), r, false);
				}
			}
		}

		#region lonely functions

		public string GetMechType()
		{
			if (mechMaker != null)
			{
				return mechMaker.MechType;
			}

			return "";
		}

		/// <summary>
		/// Restores health and clears the death flag. It does not select, enable or reactivate the
		/// character.
		/// </summary>
		public void Repair()
		{
			healthComponent.Reset();
			isDeath = false;
		}

		/// <summary>
		/// Speed for a single detail is the mech's base "moverSpeed" times that detail's
		/// "speed_scale" (default 1). For example, 5 × 1.2 prints "6" and 5 × 1.1 prints "5.5".
		/// Other parameters return null.
		/// </summary>
		public static string HandleDetailVariable(string type, string subtype, string detail, string param)
		{
			switch (param)
			{
				case "move_speed":
					float cpuScale = ConfigDatabase.instance.GetSection("details", type + "_" + subtype + "_" + detail).GetFloat("speed_scale", 1);
					float cpuSpeed = ConfigDatabase.instance.GetSection("heroes", MechToConfigName(type)).GetFloat("moverSpeed", 0);
					float mSpeed = cpuSpeed * cpuScale;

					if (MathfHelper.Frac(mSpeed) > 0.1f)
					{
						return mSpeed.ToString("0.0");
					}

					return ((int)mSpeed).ToString();
				default:
					return null;
			}
		}

		/// <summary>
		/// For "move_speed", the "speed_scale" values of all given accessors are summed (missing
		/// counts as 0) and multiplied by the base speed. For example, four scales of 0.25 with
		/// speed 4 give 4. Other parameters give 0.
		/// </summary>
		public static float HandleSummaryVariable(string param, string type, IniSectionAccessor[] accessors)
		{
			switch(param)
			{
				case "move_speed":
					float scale = 0;
					for (int i = 0; i < accessors.Length; i++)
					{
						scale += accessors[i].GetFloat("speed_scale", 0);
					}

					float cpuSpeed = ConfigDatabase.instance.GetSection("heroes", MechToConfigName(type)).GetFloat("moverSpeed", 0);
					return cpuSpeed * scale;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Mech types not listed fall through to the "Hero" config section.
		/// </summary>
		public static string MechToConfigName(string type)
		{
			switch (type)
			{
				case "Iron":
					return "IronMech_1";
				case "Wood":
					return "WoodMech_1";
				case "Stone":
					return "StoneMech_1";
				case "Crystal":
					return "CrystalMech";
				default:
					return "Hero";
			}
		}
		#endregion

	}
}
