/*
 * Defines sChestProcess, the serializable start and finish time pair that times burning here and
 * in CampFireEntity, plus a chest-style construction that burns items in its 16-slot grid the way
 * the campfire does, without building-tool removal. Slot change events for its own grid create,
 * restart or drop a timer per slot; while any timer exists the fire child and sound are on and
 * nearby attackable entities take weapon damage each tick. Each frame at most one finished slot
 * loses one unit and gains its fire results.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using SydaVio.Helpers;
using SydaVio.Entities;
using SydaVio.UI;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Zentevel;
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Extensions;
using SydaVio.Components;
using SydaVio.DamageSystem;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Player;
using SydaVio.Components.Nature;
using SydaVio.Components.Weapons;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using SydaVio.Main.Services;
using SydaVio.Components.Character;

namespace SydaVio.Entities.Constructions
{
	public class ChestProcessor : ConstructionEntity
	{
		/// <summary>
		/// Burn timer for one slot, stored as absolute game times; it is a struct, so a copy taken
		/// from a dictionary must be written back to keep changes, as Load does.
		/// </summary>
		[Serializable]
		public struct sChestProcess
		{
			private float m_StartTime;

			private float m_FinishTime;

			public sChestProcess (float startTime, float finishTime)
			{
				m_StartTime = startTime;
				m_FinishTime = finishTime;
			}
			
			/// <summary>
			/// Returns elapsed time divided by window length, not clamped: a 100 to 105 window read
			/// at 102 gives 0.4 and read at 110 gives 2.
			/// </summary>
			public float GetProgress (float currentTime)
			{
				// If the clock is behind the start, the window is moved to begin now with the same
				// length, so 90 against 100 to 103 becomes 90 to 93 and returns 0; on a copy such
				// as KeyValuePair.Value the move is not kept.
				if (currentTime < m_StartTime) {
					float num = m_FinishTime - m_StartTime;
					m_StartTime = currentTime;
					m_FinishTime = m_StartTime + num;
				}
				return ((currentTime - m_StartTime) / (m_FinishTime - m_StartTime));
			}
			
			/// <summary>
			/// Replaces both times; Load uses it to restart each saved timer from the current game
			/// time.
			/// </summary>
			public void Reset (float startTime, float finishTime)
			{
				m_StartTime = startTime;
				m_FinishTime = finishTime;
			}
			
			public void DebugPrint ()
			{
			}
		}
		
		public const string EVENT_ITEM_PROGRESS_UPDATE = "EVENT_ITEM_PROGRESS_UPDATE";
		
		private InventoryGrid m_Grid;
		
		/// <summary>
		/// Active burn timers keyed by slot index; Save writes a copy and Load replaces this
		/// dictionary with the stored one.
		/// </summary>
		private Dictionary<int, ChestProcessor.sChestProcess> m_Processes = new Dictionary<int, ChestProcessor.sChestProcess>();
		
		private float m_TimePerItem = 5f;
		
		private bool m_IsActiveProcesses;
		
		private Transform m_FireTransform;
		
		private TimeTick timeTick;
		
		private WeaponManager weaponManager;
		
		private DamageProcessor damageProcessor;
		
		public override void Awake ()
		{
			base.Awake ();
			m_TimePerItem = config.GetFloat ("time_per_item", 3f);
			transform.LockPathByRadius (true, 1f, 1f);
			m_Grid = new InventoryGrid (16, "chest");
			gameObject.AddComponent<RandomRotation> ();
			m_FireTransform = transform.FindChild ("Fire");
			// Must follow the grid and Fire lookups above, because OnReset hides that child and
			// empties every slot of the grid.
			OnReset ();
			gameObject.AddComponent<InteractReceiverComponent> ();
			damageProcessor = (gameObject.AddComponent<DamageProcessor> ());
			gameObject.AddComponent<DamageEffectProcessor> ();
			weaponManager = gameObject.AddComponent<WeaponManager> ();
			timeTick = new TimeTick (1f);
			GlobalEvents.AttachToEvent ("INVENTORY_SLOT_CHANGED", OnInventorySlotChanged);
		}
		
		private void OnInventorySlotChanged (string eventName, object[] param)
		{
			string text = (string)param [0];
			// Arguments are positional: [0] a string not used here, [1] slot index, [2] item, [3]
			// the grid that changed.
			InventoryGrid inventoryGrid = param [3] as InventoryGrid;
			if (inventoryGrid != m_Grid) {
				return;
			}
			int num = (int)param [1];
			Item item = (Item)param [2];
			// Clearing the slot, emptying the stack or placing something CanFire rejects stops
			// that slot's timer.
			if (item == null || item.Count < 1 || string.IsNullOrEmpty (item.Name) || !item.CanFire ()) {
				m_Processes.Remove (num);
				CheckActiveProcesses (false);
			} else {
				// A new timer is made for every accepted change, so replacing or adding to a slot
				// restarts its burn from the full duration.
				ChestProcessor.sChestProcess value = new ChestProcessor.sChestProcess (GameController.instance.gameTime, GameController.instance.gameTime + m_TimePerItem);
				if (!m_Processes.ContainsKey (num)) {
					m_Processes.Add (num, value);
					CheckActiveProcesses (false);
				} else {
					m_Processes [num] = value;
					CheckActiveProcesses (false);
				}
			}
		}
		
		public void CheckActiveProcesses (bool ignoreState = false)
		{
			bool flag = (m_Processes.Count > 0);
			if ((m_IsActiveProcesses != flag) | ignoreState) {
				if (flag) {
					m_FireTransform.gameObject.SetActive (true);
					cachedTransform.AudioPostEvent ("Play_Bonfire_Fire_Start");
				} else {
					m_FireTransform.gameObject.SetActive (false);
					cachedTransform.AudioPostEvent ("Play_Bonfire_Fire_Stop");
				}
				m_IsActiveProcesses = flag;
			}
		}
		
		public override void OnUpdate ()
		{
			base.OnUpdate ();
			// Burn damage and slot timers are separate: damage is limited to timeTick ticks while
			// lit, whereas timers are checked every frame.
			if (m_IsActiveProcesses && timeTick.Update (Time.deltaTime)) {
				GameEntity[] entitiesInRadius = RaycastHelper.GetEntitiesInRadius (transform.position, weaponManager.GetCurrent ().GetAttackDistance (0));
				GameEntity[] array = entitiesInRadius;
				foreach (GameEntity gameEntity in array) {
					if (gameEntity.name != "Hero" && InteractionHelper.IsAttackable(gameEntity, null)) {
						DamageBlock damageBlock = weaponManager.GetCurrent ().GetDamageBlock (0, false);
						damageBlock.sourceEntity = GameController.instance.god;
						damageProcessor.SendDamage (gameEntity, damageBlock, null);
					}
				}
			}
			foreach (KeyValuePair<int, ChestProcessor.sChestProcess> process in m_Processes) {
				if (process.Value.GetProgress (GameController.instance.gameTime) >= 1f) {
					Item item = m_Grid.GetItem (process.Key);
					Item[] fireResult = item.GetFireResult ();
					m_Grid.RemoveFromSlot (process.Key, 1);
					if (fireResult != null && fireResult.Length > 0) {
						for (int i = 0; i < fireResult.Length; i++) {
							if (fireResult [i].Name == "explode") {
								PunchExplode ();
							} else {
								m_Grid.AddItem (fireResult [i]);
								GameController.Service<QuestSystem.QuestSystem> ().ProcessEvent ("CRAFT_FIRE", new string[] {
									fireResult [i].Name
								});
								GlobalEvents.Execute ("CRAFT_FIRE");
							}
						}
					}
					// Only one finished slot is handled per frame; the return also skips progress
					// events for the remaining slots this frame.
					return;
				}
				// The progress event fires only while the chest control shows this grid, with the
				// slot index and a value clamped to 0..1.
				if (GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIChestControl>().IsGrid(m_Grid)) {
					GlobalEvents.Execute (EVENT_ITEM_PROGRESS_UPDATE, new object[] {
						process.Key,
						Mathf.Clamp01(process.Value.GetProgress(GameController.instance.gameTime))
					});
				}
			}
		}
		
		public override void OnReset ()
		{
			base.OnReset ();
			m_FireTransform.gameObject.SetActive (false);
			cachedTransform.AudioPostEvent ("Play_Bonfire_Fire_Stop");
			for (int i = 0; i < m_Grid.Count; i++) {
				m_Grid.SetItem (i, null);
			}
		}
		
		public bool IsInteractable ()
		{
			return true;
		}
		
		public string GetInteractLabel ()
		{
			return config.GetString ("interactLabel", "");
		}
		
		public override void Load (SpaceStorage storage)
		{
			base.Load(storage);
			Hashtable hashtable = storage.GetObject ("grid") as Hashtable;
			if (hashtable != null) {
				m_Grid.Load (hashtable);
			}
			if (storage.GetObject ("processes") != null) {
				// The stored dictionary replaces the live one, then each timer is restarted from
				// now, dropping any progress made before the save.
				m_Processes = (storage.GetObject ("processes") as Dictionary<int, ChestProcessor.sChestProcess>);
				foreach (int key in new List<int> (m_Processes.Keys)) {
					ChestProcessor.sChestProcess process = m_Processes [key];
					process.Reset (GameController.instance.gameTime, GameController.instance.gameTime + m_TimePerItem);
					m_Processes [key] = process;
				}
			}
			// Sets the weapon whose attack distance and damage the burn ticks use;
			// CheckActiveProcesses is then forced to sync the fire with the loaded timers.
			GetComponent<WeaponManager>().SetWeapon(config.GetString("defaultWeapon", ""), null);
			CheckActiveProcesses (true);
		}
		
		public override void Save (SpaceStorage storage)
		{
			base.Save(storage);
			Hashtable hashtable = new Hashtable ();
			m_Grid.Save (hashtable);
			storage.SetObject ("grid", hashtable);
			storage.SetObject ("processes", new Dictionary<int, ChestProcessor.sChestProcess> (m_Processes));
		}
		
		public void OnInteract (GameEntity sourceEntity)
		{
			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices> ().GetWindow<UIHeroWindow> ().GetControl<UIChestControl> ().Setup (m_Grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite ("data/textures/icons/chests/bonfire.png"), "_MENU_BONFIRE");
			GameController.Service<UIWindowServices> ().GetWindow<UIHeroWindow> ().GetControl<UIChestControl> ().move_menu_header = "_MENU_MOVE_TO_FIRE";
			GameController.Service<UIWindowServices> ().GetWindow<UIHeroWindow> ().CloseByDistance ();
		}
		
		public override bool IsLockPath ()
		{
			return config.GetBool ("isLockPath", true);
		}
		
		public override float GetSensitivity ()
		{
			return config.GetFloat ("customPathSensitivity", 1f);
		}
		
		public void PunchExplode ()
		{
			// Switches to the explosion weapon (config explodeWeapon, default FireExplodeWeapon)
			// for the blast and back to defaultWeapon at the end, so the next burn tick uses
			// normal damage again.
			GetComponent<WeaponManager>().SetWeapon(config.GetString("explodeWeapon", "FireExplodeWeapon"), null);
			string[] array = new string[] {"FXMineExplotion"};
			if (array != null && array.Length > 0) {
				GameController.Service<FXService> ().AttachEffects (gameObject, "data/config/FX/environment/boombs/", array);
				GameController.Service<FXService> ().DeattachEffects (gameObject, "data/config/FX/environment/boombs/", array);
			}
			DamageProcessor damageProcessor = GetComponent<DamageProcessor> ();
			Weapon current = GetComponent<WeaponManager> ().GetCurrent ();
			GameEntity[] entitiesInRadius = RaycastHelper.GetEntitiesInRadius (transform.position, current.GetAttackDistance (0));
			GameEntity[] array2 = entitiesInRadius;
			foreach (GameEntity gameEntity in array2) {
				// Every entity in the blast radius other than this one is hit if attackable or a
				// CharacterEntity, which includes the Hero; the fire position is attached as
				// epicenter.
				if (gameEntity != this && (InteractionHelper.IsAttackable (gameEntity, null) || gameEntity is CharacterEntity)) {
					DamageBlock damageBlock = GetComponent<WeaponManager> ().GetCurrent ().GetDamageBlock (0, false);
					damageBlock.sourceEntity = GameController.instance.god;
					damageBlock.GetDamage (0).AddOption ("epicenter", transform.position.GetString ());
					damageProcessor.SendDamage (gameEntity, damageBlock, GameController.instance.playerEntity);
				}
			}
			transform.AudioPostEvent ("Play_mine_Explode_Start");
			GetComponent<WeaponManager>().SetWeapon(config.GetString("defaultWeapon", ""), null);
		}
	}
}
