/*
 * Manages a fixed array of character slots, where slot 0 is the on-foot player and slots from 1 up
 * hold mechs. It creates characters from bundles or from prebuilt "doll" objects, switches the
 * controlled slot through ChangeSlot, removes characters, and saves or loads every slot. OnUpdate
 * keeps this object's transform on the current character, so ChangeSlot can place a newly selected
 * character where the previous one stood. The per-frame code also runs the radial mech selector,
 * and Update teleports a character that falls below a height of 40.
 */
using System;
using System.Collections.Generic;
using SydaVio.Achievements;
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities.Camera;
using SydaVio.Extensions;
using SydaVio.Libs.Input;
using SydaVio.Main;
using SydaVio.Main.Components;
using SydaVio.Main.Services;
using UnityEngine;
using SydaVio.Entities.Player;
using SydaVio.QuestSystem;
using SydaVio.Zentevel;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character 
{
	/// <summary>
	/// Select, EnterMech, ExitFromMech and the UI callback all route through ChangeSlot, which
	/// holds the switching logic.
	/// </summary>
	public class PlayerManager : BaseComponent {

		public const string EVENT_CHARACTER_ADDED 		= "ON_CHARACTER_ADDED";
		public const string EVENT_CHARACTER_REMOVED 	= "ON_CHARACTER_REMOVED";
		public const string EVENT_CHARACTER_CHANGED 	= "ON_CHARACTER_CHANGED";


		/// <summary>
		/// Sized by OnReset from config; an entry is null for an empty slot, and dead characters
		/// stay in place until removed.
		/// </summary>
		private CharacterEntity[] slots;
		/// <summary>
		/// Slot highlighted in the open selector; it may differ from currentSlotId until the player
		/// confirms.
		/// </summary>
		private int characterGearSelected;
		public bool characterGearEnabled;
		private CharacterGear _characterGear;
		/// <summary>
		/// Slot saved by Select when switching from the player into a mech; OnEventMechConstructed
		/// switches to it again.
		/// </summary>
		private int constructedSlotId;

		/// <summary>
		/// -1 means nothing is selected yet, which makes Select skip its usual checks.
		/// </summary>
		private int currentSlotId = -1;

		/// <summary>
		/// Countdown in seconds; only a value above zero counts as running, and -1 cancels it.
		/// </summary>
		private float TimerChange=-1f;
		private float TimerChangeMax=-1f;
		private int needSelectId=-1;

		PlayerController playerController;

		float updateTime1 = 0;
		float updateTime2 = 0;
		/// <summary>
		/// Last safe position for the fall teleport in Update, first set to the base location on
		/// the terrain.
		/// </summary>
		Vector3 lastPosition = new Vector3();
		GameObject HolodilnikObject;


		public override void Awake()
		{
			base.Awake();

			_characterGear = GameController.instance.gameFacadeInstance.characterGear;
			OnReset();

			// Detaching first keeps the damage handler registered once even if it was already
			// attached.
			GlobalEvents.DetachFromEvent("PlayerGetDamage", PlayerHealthChanged);
			GlobalEvents.AttachToEvent("PlayerGetDamage", PlayerHealthChanged);

			GlobalEvents.AttachToEvent("EVENT_MECH_CONSTRUCTED", OnEventMechConstructed);


			Vector2 baseLocation = GameController.instance.worldFacade.GetBasePosition();
			float y = GameController.instance.worldFacade.GetHeight(baseLocation.x, baseLocation.y);

			// The base position is 2D, so its y becomes world z and the terrain height becomes
			// world y.
			lastPosition = new Vector3(baseLocation.x, y, baseLocation.y);
		}

		private void OnEventMechConstructed(string event_name, object[] param) {
			this.ChangeSlot(this.constructedSlotId, false, true);
		}

		public int GetCurrentSlotId()
		{
			return this.currentSlotId;

		}

		public override void OnLoad(SpaceStorage storage)
		{
			base.OnLoad(storage);

			// For each slot marked as loaded, the character is rebuilt from its saved name, loaded
			// from its nested storage and hidden; Select then shows only the saved current slot.
			for (int i = 0; i < slots.Length; i++)
			{
				if (storage.GetBool("slot_loaded_" + i))
				{
					string cname = storage.GetString("slot_name_" + i);
					SpaceStorage sstorage = (SpaceStorage)storage.GetObject("slot_" + i);
					this.CreateInSlot(cname, i);
					this.slots[i].Load(sstorage);

					this.slots[i].gameObject.SetActive(false);
				}
			}
			this.Select(storage.GetInt("currentSlot", 0), true);
		}

		public override void OnSave(SpaceStorage storage)
		{
			base.OnSave(storage);

			storage.SetInt("currentSlot", this.currentSlotId);
			for(int i = 0; i < this.slots.Length; i++)
			{
				if(this.slots[i] != null)
				{
					storage.SetBool("slot_loaded_" + i, true);
					// The GameObject name is saved because CreateInSlot uses it as the "heroes"
					// config section to find the bundle on load.
					storage.SetString("slot_name_" + i, this.slots[i].name);
					SpaceStorage sstorage = new SpaceStorage();
					this.slots[i].Save(sstorage);
					storage.SetObject("slot_" + i, sstorage);
				}
				else
				{
					storage.SetBool("slot_loaded_" + i, false);
				}
			}
		}

		public override void OnReset()
		{
			// Slot count comes from the "maxCountSlots" value of the "Common" row in the "heroes"
			// table, or 4 if it is not set; the array is replaced, so existing references in it
			// are dropped.
			this.slots = new CharacterEntity[ConfigDatabase.instance.GetTable("heroes").GetInt("Common", "maxCountSlots", 4)];
			this.currentSlotId = -1; 
			this._characterGear.SetupFinalCallback(new CharacterGear.FinalSelectionCallback(this.OnUIFinalSelectionCallback));
		}

		public void ExitFromMech()
		{
			// Only acts while a mech is controlled; slot 0 must hold the player.
			if (currentSlotId != 0)
			{
				slots[currentSlotId].cachedTransform.AudioPostEvent("Play_" + slots[currentSlotId].name + "_Exit");

				float radiusEntity = slots[currentSlotId].radius;
				float radiusPlayer = slots[0].radius;

				// The first candidate is straight ahead, at the sum of both radii from the mech's
				// centre.
				Vector3 newPosition = slots[currentSlotId].transform.forward * (radiusEntity + radiusPlayer) + slots[currentSlotId].transform.position;

				int countRay = 8;

				// Casts up to 8 rays, 45 degrees apart, from 1 unit above the mech, and stops at
				// the first clear direction. If ray 0 hits and ray 1 does not, the exit point is
				// rotated 45 degrees; if all 8 hit, it lands at 360 degrees, which is straight
				// ahead again.
				for (int i = 0; i < countRay; i++)
				{
					bool hit = Physics.Raycast(new Ray(slots[currentSlotId].transform.position + new Vector3(0.0f, 1.0f, 0.0f), Quaternion.Euler(0.0f, i * 45.0f, 0.0f) * slots[currentSlotId].transform.forward), radiusEntity + radiusPlayer);
					if (hit)
					{
						newPosition = Quaternion.Euler(0.0f, ((i + 1) * 45.0f), 0.0f) * slots[currentSlotId].transform.forward * (radiusEntity + radiusPlayer) + slots[currentSlotId].transform.position;
					}
					else
					{
						break;
					}
				}

				this.ChangeSlot(0, true);
				// The world tree then adjusts the candidate point to a free spot that fits the
				// player's radius.
				Vector3 correctWorldPos = GameController.instance.worldTree.GetFreePlace(newPosition, slots[0].radius);
				slots[0].transform.position = correctWorldPos;
			}
		}

		public void OnUIFinalSelectionCallback(int idx)
		{
			// Ignores the slot already in use, empty slots and dead characters.
			if (idx != this.currentSlotId)
			{
				if (slots[idx] != null && !slots[idx].isDeath)
				{
					this.Select(idx);
				}
			}
		}

		public CharacterEntity GetSlot(int idx = -1)
		{
			// Any index out of range, including the default -1, means the current slot; with
			// nothing selected the result is null.
			if (idx < 0 || idx >= this.slots.Length)
			{
				if (this.currentSlotId >= 0 && this.currentSlotId < this.slots.Length)
				{
					return this.slots[this.currentSlotId];
				}
				return null;
			}
			return this.slots[idx];
		}

		void Update()
		{
			// Every 5 seconds, a grounded position above height 40 is stored as the return point.
			updateTime1 += Time.deltaTime;
			if (updateTime1 > 5.0f)
			{
				updateTime1 = 0.0f;
				if (Entity.cachedTransform.position.y > 40.0f && GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<CharacterController>().isGrounded)
				{
					lastPosition = Entity.cachedTransform.position;
				}
			}
			// Every 0.1 seconds, a character below height 40 is teleported back to that stored
			// point.
			updateTime2 += Time.deltaTime;
			if (updateTime2 > 0.1f)
			{
				updateTime2 = 0.0f;
				if (Entity.cachedTransform.position.y < 40)
				{
					GameController.instance.playerEntity.Teleport(lastPosition);
				}
			}

			// While the countdown runs, the icon fill shows the remaining share of time, for
			// example 0.5 of 2 seconds left gives 0.25. Movement, the listed buttons or the right
			// mouse button cancel it; reaching zero hides the icon and switches to needSelectId.
			if (TimerChange > 0)
			{
				TimerChange -= Time.deltaTime;
				GameController.instance.InteractTimeIcon.fillAmount = TimerChange / TimerChangeMax;

				if (IsAnyKeyPressed())
				{	
					GameController.instance.InteractTimeIcon.transform.parent.gameObject.SetActive(false);
					TimerChange = -1;
					
				}
				else
				{
					if (TimerChange <= 0)
					{
						GameController.instance.InteractTimeIcon.transform.parent.gameObject.SetActive(false);
						ChangeSlot(needSelectId);
						
					}
				}
			}
		}

		public bool IsAnyKeyPressed()
		{
			return GameController.instance.inputService.LeftStickYIsPressed("ignore") 
				|| GameController.instance.inputService.LeftStickXIsPressed("ignore") 
				|| GameController.instance.inputService.BottomButtonIsPressed() 
				|| GameController.instance.inputService.LeftButtonWasPressed() 
				|| GameController.instance.inputService.GetMouseButton(1);
		}

		/// <summary>
		/// Taking damage cancels a running switch countdown.
		/// </summary>
		private void PlayerHealthChanged(string name, System.Object[] param)
		{
			if (TimerChange > 0)
			{
				GameController.instance.InteractTimeIcon.transform.parent.gameObject.SetActive(false);
				TimerChange = -1;
			}
		}

		public bool IsCharacterCanSwitch()
		{
			// The player on foot cannot switch while terrain lies within 1.5 units of a point 2
			// units above them; mechs are never blocked here.
			if (currentSlotId == 0)
			{
				CharacterEntity characterEntity = GetSlot();
				Vector3 rayOrigin = characterEntity.cachedTransform.position + Vector3.up * 2.0f;
				if (Physics.CheckSphere(rayOrigin, 1.5f, 1 << LayerMask.NameToLayer("Terrain")))
				{
					return false;
				}
			}
			return true;
		}

		public void AlignCharacter()
		{
			CharacterEntity characterEntity = GetSlot(0);

			Vector3 rayOrigin = characterEntity.cachedTransform.position + Vector3.up * 2.0f;

			RaycastHit hit;
			hit = new RaycastHit();
			// Casts horizontal rays every 25 degrees (0 to 350, 15 rays) up to 1.5 units. At the
			// first terrain hit, the player moves 0.5 units sideways toward the hit point with the
			// height unchanged; with no hit the player stays put.
			for (int i = 0; i < 360; i += 25)
			{
				if (Physics.Raycast(rayOrigin, Vector3Extensions.RotateAroundY(new Vector3(1.0f, 0.0f, 0.0f), i * Mathf.Deg2Rad), out hit, 1.5f, 1 << LayerMask.NameToLayer("Terrain")))
				{
					Vector3 direction = hit.point - characterEntity.cachedTransform.position;
					direction.Normalize();
					direction.y = 0.0f;
					characterEntity.cachedTransform.position = characterEntity.cachedTransform.position + direction * 0.5f;
					break;
				}
			}
		}

		public void ChangeSlot(int idx, bool stayAlive=false, bool visualize=true)
		{
			// Leaving the player for a mech first shifts the player if terrain is too close above
			// them.
			if (currentSlotId == 0 && idx > 0)
			{
				if (!IsCharacterCanSwitch())
				{
					AlignCharacter();
				}
			}

			GameController.Service<SpellSystemService>().StopAll();

			// Without stayAlive, every enabled slot not marked isStayAlive is deselected; with it,
			// only the previous character is, and it is told to stay alive.
			if(currentSlotId > -1) {
				CharacterEntity previousEntity = this.GetSlot();
				if(!stayAlive) {
					for(int i = 0; i < slots.Length; i++) {
						if(slots[i] != null && slots[i].IsEnabled() && !slots[i].isStayAlive) {
							slots[i].SendMessage("OnDeselectCharacter", false);
						}
					}
				} else {
					if(previousEntity != null) {
						previousEntity.SendMessage("OnDeselectCharacter", stayAlive);
					}
				}
			}
			// The outgoing character keeps its camera zoom, and the incoming one's stored zoom is
			// restored below.
			if(CameraEntity.current != null) {
				CharacterEntity currentEntity = this.GetSlot();
				if(currentEntity != null) currentEntity.CameraZoom = CameraEntity.current.zoom;
			}
			currentSlotId = idx;
			var _selectedEntity = this.GetSlot();

			

			if (CameraEntity.current != null && _selectedEntity != null) CameraEntity.current.zoom = _selectedEntity.CameraZoom;
			if (_selectedEntity != null) {
				if(this.currentSlotId == 0)
				{
					_selectedEntity.GetComponent<DamageEffectProcessor>().StopAllEffectsExcluding("InvisibleSpell");
				}
				// The new character takes this object's pose, which OnUpdate keeps equal to the
				// previous character's pose.
				_selectedEntity.transform.position = this.transform.position;
				_selectedEntity.transform.rotation = this.transform.rotation;
				_selectedEntity.GetComponent<Mover>().SetRotateTarget(this.transform.rotation, 1);
				_selectedEntity.gameObject.SetActive(true);
				_selectedEntity.gameObject.SendMessage("OnSelectCharacter");
				if(visualize) {
					_selectedEntity.gameObject.SendMessage("OnVisualizeSelection");
				} else {
					_selectedEntity.gameObject.SendMessage("OnVisualizeDeselection");
				}
				CameraEntity.current.LoadForEntity(_selectedEntity.gameObject);
				CameraEntity.current.SetTargetEntity(_selectedEntity.gameObject);
			}
			GameController.Service<AchievementService>().ProcessEvent("CHANGE_MECH");
			GlobalEvents.Execute(EVENT_CHARACTER_CHANGED, _selectedEntity);
		}

        public int GetAutopilotCount()
        {
            // Counts living characters marked isStayAlive.
            int num = 0;
            for (int i = 0; i < this.slots.Length; i++)
            {
                if (this.slots[i] != null && !this.slots[i].isDeath && this.slots[i].isStayAlive)
                {
                    num++;
                }
            }
            return num;
        }


        public void Select(GameObject obj)
		{
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] != null && slots[i].gameObject == obj)
				{
					this.Select(i);
					return;
				}
			}
		}

		public void Select(int idx, bool visualize=true)
		{
			// Если ни один персонаж не выбран
			// Позваоляем игроку выбрать его
			if (currentSlotId < 0)
			{
				this.ChangeSlot(idx,false,visualize);
				return;
			}

			// Не совершаем действия если:
			// 1) Выбран пустой слот
			// 2) Выбран уже текущий выбранный персонаж
			if(idx < 0 || idx == this.currentSlotId)
			{
				return;
			}
				
			// Если хотим переключиться на игрока то просто переключаемся
			if (idx == 0)
			{
				this.ChangeSlot(idx,false,visualize);
			}
			else if(idx > 0 && currentSlotId != 0)
			{
				this.ChangeSlot(idx,false,visualize);
			}
			else
			{
				// Only reached when the player on foot picks a mech; the player is deselected and
				// the mech index is kept for OnEventMechConstructed.
				slots[currentSlotId].OnDeselectCharacter(false);
				constructedSlotId = idx;
				this.ChangeSlot(idx, false, visualize);
			}
			
			if (idx > 0)
			{
				this.transform.AudioPostEvent("Play_" + slots[idx].name + "_Select");
			}
		}

		public int CreateInSlot(string entityName, int idx, bool autoSelect=false)
		{
			// The bundle comes from the "bundle" key of the entityName section in the "heroes"
			// table, and the object is named entityName so OnSave can write it back.
			string bundleName = ConfigDatabase.instance.GetSection("heroes", entityName).GetString("bundle", "");
			GameObject target = BundleUtils.CreateFromBundle(bundleName);
			target.name = entityName;
			CharacterEntity entity = target.AddComponent<CharacterEntity>();
			this.slots[idx] = entity;
			// Without autoSelect, the new character is hidden until selected.
			if(autoSelect)
			{
				this.Select(idx);
			}
			else
			{
				target.SetActive(false);
			}
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(EVENT_CHARACTER_ADDED, entityName);
			GlobalEvents.Execute(EVENT_CHARACTER_ADDED);
			entity.OnCreateSlot();
			return idx;
		}

		public int CreateSlot(string entityName, bool autoSelect=false)
		{
			// Takes the first slot that is empty or holds a dead character; a dead one is
			// overwritten without calling Remove. Returns -1 when every slot holds a living
			// character.
			for(int i = 0; i < slots.Length; i++)
			{
				if(slots[i] == null || slots[i].isDeath) 
				{
					this.CreateInSlot(entityName, i, autoSelect);
					return i;
				}
			}
			return -1;
		}

		public int CreateFromDoll(GameObject doll)
		{
			int idx = -1;
			// Prefers the highest-numbered empty slot, then the highest-numbered dead one; with 4
			// slots where 1 and 3 are empty, slot 3 is used.
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] == null) 
				{
					idx = i;
				}
			}
			if(idx < 0)
			{
				for (int i = 0; i < slots.Length; i++)
				{
					if (slots[i] != null && slots[i].isDeath)
					{
						idx = i;
					}
				}
			}
			if (idx > -1)
			{
				if (slots[idx] != null && slots[idx].isDeath)
				{
					// Removing a dead slot here also switches control to slot 0.
					this.Remove(idx, true);
				}
				doll.transform.parent = null;
				// Dropping the "_MechMaker" suffix leaves the name that later serves as a config
				// section on load.
				doll.name = doll.name.Replace("_MechMaker", "");
				CharacterEntity entity = doll.GetComponent<CharacterEntity>();
				if(entity == null) entity = doll.AddComponent<CharacterEntity>();
				else entity.SetEnabled(true);
				slots[idx] = entity;
				doll.SetActive(false);
				entity.pausedSelf = false;
				entity.SetWeaponFromHand();
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(EVENT_CHARACTER_ADDED, doll.name);
				GlobalEvents.Execute(EVENT_CHARACTER_ADDED);
				entity.OnCreateSlot();
				return idx;
			}
			return -1;
		}


		/// <summary>
		/// Prepares a doll like CreateFromDoll but puts it in no slot, so the caller must track the
		/// returned entity.
		/// </summary>
		public CharacterEntity CreateFromDollGarge(GameObject doll)
		{
			doll.transform.parent = null;
			doll.name = doll.name.Replace("_MechMaker", "");
			CharacterEntity entity = doll.GetComponent<CharacterEntity>();
			if (entity == null) entity = doll.AddComponent<CharacterEntity>();
			else entity.SetEnabled(true);
			doll.SetActive(false);
			entity.pausedSelf = false;
			entity.SetWeaponFromHand();
			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(EVENT_CHARACTER_ADDED, doll.name);
			GlobalEvents.Execute(EVENT_CHARACTER_ADDED);
			entity.OnCreateSlot();
			return entity;
		}

		/// <summary>
		/// Fills only the given index, and returns -1 if that slot is taken.
		/// </summary>
		public int CreateFromDoll(GameObject doll,int index)
		{
			if(slots[index] == null)
			{
				doll.transform.parent = null;
				doll.name = doll.name.Replace("_MechMaker", "");
				CharacterEntity entity = doll.GetComponent<CharacterEntity>();
				if (entity == null) entity = doll.AddComponent<CharacterEntity>();
				else entity.SetEnabled(true);
				slots[index] = entity;
				doll.SetActive(false);
				entity.pausedSelf = false;
				entity.SetWeaponFromHand();
				GameController.Service<QuestSystem.QuestSystem>().ProcessEvent(EVENT_CHARACTER_ADDED, doll.name);
				GlobalEvents.Execute(EVENT_CHARACTER_ADDED);
				entity.OnCreateSlot();
				return index;
			}
			return -1;
		}

		/// <summary>
		/// Builds a visible bundle object with a MechMakerComponent; the "_MechMaker" suffix marks
		/// it so the CreateFromDoll methods strip it when adopting the doll.
		/// </summary>
		public GameObject CreateEmptyMech(string entityName, bool mechmaker = false)
		{
			string bundleName = ConfigDatabase.instance.GetSection("heroes", entityName).GetString("bundle", "");
			GameObject target = BundleUtils.CreateFromBundle(bundleName);
			target.name = entityName;
			if (mechmaker) target.name += "_MechMaker";
			target.AddComponent<MechMakerComponent>();
			target.SetActive(true);
			return target;
		}

		public void EnterMech(CharacterEntity entity)
		{
			int idx = Array.IndexOf(slots, entity);
			// Entering needs the player on foot and a living, enabled mech in a slot above 0; the
			// player is moved onto the mech before control passes to it.
			if (this.currentSlotId == 0 && idx > 0 && idx < slots.Length && slots[idx].IsEnabled() && !slots[idx].isDeath)
			{
				GetSlot(0).transform.position = GetSlot(idx).transform.position;
				GetSlot(0).transform.rotation = GetSlot(idx).transform.rotation;
				ChangeSlot(idx);
			}
		}

		public void Remove(CharacterEntity entity)
		{
			int idx = Array.IndexOf(slots, entity);
			if(idx > -1)
			{
				this.Remove(idx, false);
			}
		}

		public CharacterEntity RemoveGet(int idx = -1, bool change=true, bool visualize=true)
		{
			// An out-of-range index means the current slot.
			if(idx < 0 || idx >= slots.Length)
			{
				idx = this.currentSlotId;
			}
			if (slots[idx] == null) return null;
			GameController.Service<SpellSystemService>().StopAll();
			if(change)
			{
				// Control moves to slot 0 before the slot is cleared, and the entity's queued
				// actions are flushed; the disabled entity goes back to the caller.
				this.ChangeSlot(0, visualize);
			}
			CharacterEntity entity = slots[idx].GetComponent<CharacterEntity>();
			entity.GetComponent<PlayerController>().FlushActions();
			
			entity.SetEnabled(false);
			slots[idx] = null;
			GlobalEvents.Execute(EVENT_CHARACTER_REMOVED);
			return entity;
		}

		public void Remove(int idx = -1, bool change=true)
		{
			if(idx < 0 || idx >= slots.Length)
			{
				idx = this.currentSlotId;
			}
			// Unlike RemoveGet, there is no check for an empty slot, and the object is also
			// deactivated.
			CharacterEntity entity = slots[idx].GetComponent<CharacterEntity>();
			entity.SetEnabled(false);
			slots[idx].gameObject.SetActive(false);
			slots[idx] = null;
			if(change)
			{
				this.ChangeSlot(0);
			}
			GlobalEvents.Execute(EVENT_CHARACTER_REMOVED);
		}

		public override void OnUpdate ()
		{
			
			CharacterEntity cur;

			// Characters not in control are updated before the null checks below, so they update
			// even when those checks end the method early.
			for(int i = 0; i < this.slots.Length; i++)
			{
				if (this.slots[i] != null && i != this.currentSlotId)
				{
					this.slots[i].OnInactiveUpdate();
				}
			}

			if (GameController.instance == null) { return; }

			if (GameController.instance.serviceManager == null)
			{
				return;
			}

			cur = GetSlot();
			if (cur != null)
			{
				transform.position = cur.transform.position;
				transform.rotation = cur.transform.rotation;
				
				playerController = cur.playerController;
			}
			if(playerController == null)
				return;

            // The selector only opens when no spell use result is pending.
            bool zero = GameController.instance.serviceManager.GetService<SpellSystemService>().currentEvent == SpellSlot.UseSpellResult.None;



            if (!GameController.instance.inputService.IsGamepad())
            {
                if (InputService.adaptiveControll.ExitMech(true) && this.currentSlotId > 0 && GameController.instance.inputService.CheckLayer())
                {
                    ExitFromMech();
                }
            }

            // Opens the selector when it is closed and the player is idle or only moving. Each
            // slot gets its icons: living characters use the "cgear_icon_*" keys, dead ones use
            // the "damage_cgear_icon_*" keys, empty slots get blanks, and mech-maker builds also
            // get a body texture.
            if (!characterGearEnabled && InputService.adaptiveControll.SelectMechStart() 
                && zero && (playerController.actionMachine.IsEmpty() || playerController.actionMachine.IsActionExists("move")))
			{
                AudioHelper.PostEvent("Play_MechChose");
                characterGearEnabled = true;
				for (int i = 0; i < slots.Length; i++)
				{
					CharacterEntity ent = slots[i];
					if (ent != null)
					{
						string body = null;
						MechMakerComponent make = ent.GetComponent<MechMakerComponent>();
						if (make != null)
						{
							body = string.Format("data/textures/icons/cgear/subtypes/on/{0}_{1}.png", make.MechType.ToLower(), make.GetBody().ToLower());
						}
						if (slots[i].isDeath)
						{
							_characterGear.SetupSlot(i, ent.config.GetString("damage_cgear_icon_left", ""), ent.config.GetString("damage_cgear_icon_top", ""), ent.config.GetString("damage_cgear_icon_bottom", ""), false, body);
						} else
						{
							_characterGear.SetupSlot(i, ent.config.GetString("cgear_icon_left", ""), ent.config.GetString("cgear_icon_top", ""), ent.config.GetString("cgear_icon_bottom", ""), true, body);
						}
					}
					else
					{
						_characterGear.SetupSlot(i, "", "", "", false);
					}
				}
				characterGearSelected = this.currentSlotId;
				_characterGear.Show(this.currentSlotId);
			}
			if (characterGearEnabled && InputService.adaptiveControll.SelectMechStop())
			{
				characterGearEnabled = false;
				_characterGear.Hide();
			}

			if (characterGearEnabled)
			{
				_characterGear.ToggleMouseInput(!GameController.instance.inputService.IsGamepad());
				// On gamepad the exit-mech button works inside the selector and closes it.
				if (GameController.instance.inputService.IsGamepad() && InputService.adaptiveControll.ExitMech(false) && this.currentSlotId > 0)
				{
					ExitFromMech();
					_characterGear.Hide(false, false);
					characterGearEnabled = false;
				} else if(GameController.instance.inputService.IsGamepad())
				{
					// The stick angle picks a slot: right (-45 to 45 degrees) is 1, down is 0,
					// left is 3 and up is 2. Readings of 0.4 or less, or an empty target slot,
					// keep the current highlight.
					Vector3 look = GameController.instance.inputService.GetLookValue(null);

					int newSlot = characterGearSelected;
					if (look.magnitude > 0.4f)
					{
						float angle = Mathf.Atan2(look.z, look.x) * 180.0f / Mathf.PI;
						while (angle < 0)
						{
							angle += 360;
						}

						if (angle > 315 || angle <= 45)
						{
							newSlot = 1;
						} else if (angle > 225 && angle <= 315)
						{
							newSlot = 0;
						} else if (angle > 135 && angle <= 225)
						{
							newSlot = 3;
						} else
						{
							newSlot = 2;
						}
					}
					if (slots[newSlot] == null)
					{
						newSlot = characterGearSelected;
					}
					if (newSlot != characterGearSelected)
					{
						AudioHelper.PostEvent("Play_MechChose");
						this._characterGear.UpdateSelected(newSlot);
						characterGearSelected = newSlot;
					}
				}
			}
		}

		public CharacterEntity[] GetAllSlots()
		{
			// Returns the internal array, so callers see, and can change, the live slots.
			return this.slots;
		}

		public int GetActiveSlotsCount(bool excludeDeath=false)
		{
			int count = 0;
			for(int i = 0; i < slots.Length; i++)
			{
				if(slots[i] != null)
				{
					if(!excludeDeath || !slots[i].isDeath)
					{
						count ++;
					}
				}
			}
			return count;
		}

		public CharacterEntity[] GetActiveSlots(bool excludeDeath=false)
		{
			List<CharacterEntity> list = new List<CharacterEntity>();
			for(int i = 0; i < slots.Length; i++)
			{
				if(slots[i] != null)
				{
					if(!excludeDeath || !slots[i].isDeath)
					{
						list.Add(slots[i]);
					}
				}
			}
			return list.ToArray();
		}

		public CharacterEntity[] GetActiveMechSlots(bool excludeDeath = false)
		{
			List<CharacterEntity> list = new List<CharacterEntity>();
			// Starting at 1 leaves out the player in slot 0.
			for (int i = 1; i < slots.Length; i++)
			{
				if (slots[i] != null)
				{
					if (!excludeDeath || !slots[i].isDeath)
					{
						list.Add(slots[i]);
					}
				}
			}
			return list.ToArray();
		}

		public int GetEmptySlotId(bool includingDeath = false)
		{
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] == null)
				{
					return i;
				}
			}
			// With includingDeath, the first dead slot is removed, which also switches control to
			// slot 0, and its index is returned.
			if (includingDeath)
			{
				for (int i = 0; i < slots.Length; i++)
				{
					if (slots[i] != null && slots[i].isDeath)
					{
						Remove(i, true);
						return i;
					}
				}
			}
			return -1;
		}

		public CharacterEntity[] GetGarbageSlots()
		{
			List<CharacterEntity> list = new List<CharacterEntity>();
			// Dead mechs only; slot 0 is not checked.
			for (int i = 1; i < slots.Length; i++)
			{
				if (slots[i] != null && slots[i].isDeath)
				{
					list.Add(slots[i]);
				}
			}
			return list.ToArray();
		}



	}

}
