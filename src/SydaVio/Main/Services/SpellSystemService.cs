/*
 * Runs the player's spell bar of three slots: it builds slots from the current character's spell
 * config, ticks their timers, and turns button clicks and gamepad or keyboard input into spell
 * use. SetupSpells is called when the character changes; it saves the outgoing character's slot
 * statuses under its guid and restores the incoming character's statuses by its GUID. Every press
 * goes to PressedSpell, a small state machine on currentEvent and currentSlot: from None a press
 * tries a slot, and the result decides whether the next press goes to Prepare or PushAction.
 * Update also shows or hides the gamepad and keyboard hints, and ignores spell input while the
 * player is pushed or stunned or the hero window is open.
 */
using UnityEngine;
using SydaVio.Services;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Entities.Player;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.Character;
using System.Collections.Generic;
using SydaVio.Components.ControlSystem.SpellActions;
using SydaVio.Libs.Input;

namespace SydaVio.Main.Services
{
    public class SpellSystemService : BaseService
    {
        /// <summary>
        /// Identifier passed to the last SetupSpells; SaveStatuses files the shown slots' statuses
        /// under it.
        /// </summary>
        string guid = "";
        /// <summary>
        /// Slots for the current character in spell-list order; an entry is null for a spell above
        /// the player's level. The array is null after ResetPanel until SetupSpells fills it.
        /// </summary>
        SpellSlot[] currentCharacterSlots;
        /// <summary>
        /// Gamepad hints for the three slots, shown only while the spell-select input is held.
        /// </summary>
        CanvasGroup[] spellsHelpers;
        GameObject window;
        GameObject ltOn;
        GameObject ltOff;
	    /// <summary>
	    /// State of the input flow: None waits for a slot press, while Prepare and PushAction send
	    /// the next press to Prepare or PushAction with currentSlot as the slot already in use.
	    /// </summary>
	    public SpellSlot.UseSpellResult currentEvent;
        public SpellSlot currentSlot;
        /// <summary>
        /// Saved slot statuses per character identifier, each array indexed like
        /// currentCharacterSlots.
        /// </summary>
        Dictionary<string, SpellStatus[]> statuses;
        GameObject keyboardHelper;
        
        public SpellSystemService()
            : base()
        {
            // UI objects are looked up by name here, so spells-a, spells-x, spells-y, Spells and
            // its children must exist when the service is created. The LT hint is shown only if a
            // gamepad is present at that moment.
            spellsHelpers = new CanvasGroup[] {
                GameObject.Find("spells-a").GetComponent<CanvasGroup>(),
                GameObject.Find("spells-x").GetComponent<CanvasGroup>(),
                GameObject.Find("spells-y").GetComponent<CanvasGroup>()
            };
			window = GameObject.Find("Spells");
			Transform LT = window.transform.FindChild ("LT");
			if (InputService.HaveGamepad ()) {
				LT.gameObject.SetActive (true);
			} else {
				LT.gameObject.SetActive (false);
			}
            ltOn = LT.FindChild("LtON").gameObject;
            ltOff = LT.FindChild("LtOff").gameObject;

            (window.transform.Find("SpellSlot 1").GetComponent<UnityEngine.UI.Button>()).onClick.AddListener(SpellSlotClick1);
            (window.transform.Find("SpellSlot 2").GetComponent<UnityEngine.UI.Button>()).onClick.AddListener(SpellSlotClick2);
            (window.transform.Find("SpellSlot 3").GetComponent<UnityEngine.UI.Button>()).onClick.AddListener(SpellSlotClick3);
            keyboardHelper = window.transform.FindChild("kbhelper").gameObject;
            statuses = new Dictionary<string, SpellStatus[]>();
        }

        /// <summary>
        /// The three slot buttons route to PressedSpell only when CheckSpellAvalible returns false.
        /// </summary>
        void SpellSlotClick1()
        {
            if (!CheckSpellAvalible()) {
                this.PressedSpell(1);
            }
        }

        void SpellSlotClick2()
        {
            if (!CheckSpellAvalible())
            {
                this.PressedSpell(2);
            }
        }

        void SpellSlotClick3()
        {
            if (!CheckSpellAvalible())
            {
                this.PressedSpell(3);
            }
        }

        /// <summary>
        /// Returns true when spells are blocked: a blocking player action, the hero window open, or
        /// the input layer check failing.
        /// </summary>
        bool CheckSpellAvalible() {
            return 
                (HaveBadAction()
                || GameController.instance.serviceManager.GetService<UIWindowServices>().GetWindow<UIHeroWindow>().gameObject.activeSelf) 
                || InputService.adaptiveControll.CheckLayer() == false;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

		/// <summary>
		/// True when any link from the game controller down to the character's action machine is
		/// missing, or when a push or stun action is running.
		/// </summary>
		bool HaveBadAction(){
			if (GameController.instance == null) {
				return true;
			}
			if (GameController.instance.playerEntity == null) {
				return true;
			}
			CharacterEntity pers = GameController.instance.playerEntity.GetCurrentCharacter();
			if (pers == null) {
				return true;
			} 
			PlayerController controller = pers.GetComponent<PlayerController>();
			if (controller == null) {
				return true;
			}
			if (controller.actionMachine == null) {
				return true;
			}
			if (controller.actionMachine.IsActionExists("push")){
				return true;
			}
            if (controller.actionMachine.IsActionExists("stun"))
            {
                return true;
            }
			return false;
		}
        
        /// <summary>
        /// Matches on each slot's action number from config, not on array position, so key 2 finds
        /// the slot whose action is 2. Null entries are skipped, so locked spells never match.
        /// </summary>
        public SpellSlot GetSpellSlot(int index) {
            if (currentCharacterSlots != null)
            {
                for (int i = 0; i < currentCharacterSlots.Length; i++)
                {
                    if (currentCharacterSlots[i] != null && currentCharacterSlots[i].action == index)
                    {
                        return currentCharacterSlots[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The array is created the first time with one entry per slot, and locked slots store
        /// null. Nothing is saved before the first SetupSpells, while guid is still empty.
        /// </summary>
        public void SaveStatuses() {
            if (currentCharacterSlots == null || string.IsNullOrEmpty(guid)) {
                return;
            }
            if (!statuses.ContainsKey(guid)) {
                statuses[guid] = new SpellStatus[currentCharacterSlots.Length];
            }
            for (int i = 0; i < currentCharacterSlots.Length; i++) {
                if (currentCharacterSlots[i] != null) {
                    SpellStatus status = currentCharacterSlots[i].GetStatus();
                    statuses[guid][i] = status;
                } else {
                    statuses[guid][i] = null;
                }
            }
        }

        /// <summary>
        /// Statuses are restored by index for the current character's GUID, and each used entry is
        /// cleared, so a saved status is applied only once.
        /// </summary>
        public void LoadStatuses() {
            var player = GameController.instance.playerEntity.GetCurrentCharacter();
            if (statuses != null && statuses.ContainsKey(player.GUID)) {
                for (int i = 0; i < currentCharacterSlots.Length; i++) {
                    if (statuses[player.GUID][i] != null) {
                        currentCharacterSlots[i].LoadStatuse(statuses[player.GUID][i]);
                        statuses[player.GUID][i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// The action string is converted through decimal to an array index, so "2" updates index
        /// 2; a hero with no saved statuses is ignored.
        /// </summary>
        public void TimerUpdate(string hero, string action, float timeout) {
            if (statuses.ContainsKey(hero)) {
                statuses[hero][(int)System.Convert.ToDecimal(action)].Timeout = timeout;
            }
        }

        /// <summary>
        /// Order matters: the outgoing statuses are saved under the old guid before it is replaced,
        /// then the panel and state are reset, and saved statuses are loaded last onto the new
        /// slots.
        /// </summary>
        public void SetupSpells(string[] spellNames, int[] spellLevels, string guid)
        {
            this.SaveStatuses();
            this.guid = guid;
            ResetPanel();
            currentEvent = SpellSlot.UseSpellResult.None;
            currentSlot = null;
            window.SetActive(true);
            // With no spell names the slots stay null from ResetPanel and nothing is loaded.
            if (spellNames.Length > 0)
            {
                int playerLevel = GameController.instance.playerEntity.levelManager.GetLevel();
                if (!window.activeSelf)
                {
                    window.SetActive(true);
                }
                currentCharacterSlots = new SpellSlot[spellNames.Length];
                for (int i = 0; i < spellNames.Length; i++)
                {
                    XmlSectionAccessor section = XmlConfigDatabase.GetConfigAccessor(GameController.instance.playerEntity.GetCurrentCharacter().config.GetString("spellConfigPath", "")).GetSection(spellNames[i]);
                    // At player level 3 with spell levels [1, 5], the first spell gets a usable
                    // slot and the second is drawn locked with "lvl 5".
                    if (playerLevel >= spellLevels[i])
                    {
                        var component = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<MechMakerComponent>();
                        // When the character has a MechMakerComponent, recharge comes from its
                        // detail value for the spell's detail_type, with the section's
                        // recharge_timeout (or 0) as the default.
                        float rechargeTimeout = component != null ? component.GetConfigDetailFloatValue("recharge_timeout", section.GetString("detail_type", ""), section.GetFloat("recharge_timeout", 0f)) : 
                            section.GetFloat("recharge_timeout", 0f);
                        currentCharacterSlots[i] = SetSlot(section.GetInt("action", 0), spellNames[i], section.GetString("icon", ""), rechargeTimeout, section.GetBool("useCursor", false));
                    }
                    else
                    {
                        // The locked slot is drawn on the panel but not stored, so presses never
                        // reach it.
                        currentCharacterSlots[i] = null;
                        SpellSlot slot = new SpellSlot(window,section.GetInt("action", 0));
                        slot.SetData("Locked", "data/textures/icons/spells/ring.png", 0, false, "lvl " + spellLevels[i], false);
                        slot.SetReadyMode();
                    }
                }
                LoadStatuses();
            }
        }
        
        public SpellSlot SetSlot(int idx, string spell, string icon, float rechargeTimeout, bool useCursor)
        {
            SpellSlot slot = new SpellSlot(window, idx);
            slot.SetData(spell, icon, rechargeTimeout, useCursor, "", true);
            slot.SetActiveGameObject(true);
            return slot;
        }

        /// <summary>
        /// Draws "Empty" in slots 1 to 3; these SpellSlot objects are only for display and are not
        /// kept.
        /// </summary>
        public void ResetPanel()
        {
            currentCharacterSlots = null;
            for (int i = 1; i < 4; i++)
            {
                var slot = new SpellSlot(window, i);
                slot.SetData("Empty", "data/textures/icons/spells/ring.png", 0f, false, "", true);
                slot.SetReadyMode();
            }
        }

        /// <summary>
        /// 0 means no press this frame. In None, a press tries the matching slot, and the result
        /// becomes the new state; other states not listed here do nothing.
        /// </summary>
        public void PressedSpell(int pressedSpell)
        {
            if (pressedSpell == 0) {
                return;
            }
            switch (currentEvent)
            {
                case SpellSlot.UseSpellResult.None:
                    SpellSlot slot = this.GetSpellSlot(pressedSpell);
                    if (slot != null)
                    {
                        currentEvent = slot.TryUseSpell();
                        currentSlot = slot;
                        break;
                    }
                    break;
                case SpellSlot.UseSpellResult.PushAction:
                    PushAction(pressedSpell);
                    break;
                case SpellSlot.UseSpellResult.Prepare:
                    this.Prepare(pressedSpell);
                    break;
            }
        }

        /// <summary>
        /// Stops preparing on every stored slot; currentEvent goes back to None only if at least
        /// one slot is non-null, and currentSlot is left as it was.
        /// </summary>
        public void StopAll() {
            if (currentCharacterSlots == null || currentCharacterSlots.Length == 0) {
                return;
            }
            for (int i = 0; i < currentCharacterSlots.Length; i++) {
                var slot = currentCharacterSlots[i];
                if (slot != null) {
                    slot.StopPrepare();
                    currentEvent = SpellSlot.UseSpellResult.None;
                }
            }
        }

        /// <summary>
        /// A second press while a slot is prepared: pressing the same slot cancels it. Pressing
        /// another slot fires that one at once if it can be used without an action and is not
        /// recharging, leaving the prepared slot as it is; otherwise the prepared slot stops and
        /// the new one is tried.
        /// </summary>
        private void Prepare(int pressedSpell)
        {
            SpellSlot target = this.GetSpellSlot(pressedSpell);
            if (target == null)
            {
                return;
            }

            if (currentSlot.spell != target.spell)
            {              
                var action = target.CreateAction();
                if (action.CanUseWithoutAction() && target.mode != SpellSlot.SpellMode.Recharge)
                {
                    target.SetRechargeMode();
                    action.UseWithoutAction();
                }
                else
                {
                    if (currentSlot != null)
                    {
                        currentSlot.StopPrepare();
                    }

                    currentEvent = target.TryUseSpell();
                    currentSlot = target;
                }
            }
            else
            {
                if (currentSlot != null)
                {
                    currentSlot.StopPrepare();
                    currentSlot.StopWaitMode();
                }
                currentEvent = SpellSlot.UseSpellResult.None;
                currentSlot = null;
            }
        }

        /// <summary>
        /// While an action runs, only a different slot that can be used without an action and is
        /// not recharging fires; every other press does nothing.
        /// </summary>
        private void PushAction(int pressedSpell)
        {
            SpellSlot target = this.GetSpellSlot(pressedSpell);
            if (target != null && target != currentSlot)
            {                
                var action = target.CreateAction();
                if (action.CanUseWithoutAction() && target.mode != SpellSlot.SpellMode.Recharge)
                {
                    action.UseWithoutAction();
                    target.SetRechargeMode();
                }
            }
        }

        private void UpdateCharacterSlots()
        {
            if (currentCharacterSlots != null)
            {
                for (int i = 0; i < currentCharacterSlots.Length; i++)
                {
                    if (currentCharacterSlots[i] != null)
                    {
                        currentCharacterSlots[i].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Slot timers advance only while the game is not paused. The input part returns early when
        /// spells are blocked, leaving the hints and state untouched that frame.
        /// </summary>
        public override void Update()
        {
            if (!GameController.isPaused) {
                this.UpdateCharacterSlots();
            }
            if (this.HaveBadAction() || GameController.instance.serviceManager.GetService<UIWindowServices>().GetWindow<UIHeroWindow>().gameObject.activeSelf) {
                return;
            }
            // A cancel input drops a prepared spell back to None.
            if (currentEvent == SpellSlot.UseSpellResult.Prepare && InputService.adaptiveControll.WasCencelSelectSpell()) {
                if (currentSlot != null) {
                    currentSlot.StopPrepare();
                }
                currentEvent = SpellSlot.UseSpellResult.None;
                currentSlot = null;
            }
			// On a gamepad the LT on and off icons and the slot hints follow whether spell select
			// is held; with keyboard input they are all hidden.
			if (GameController.instance.inputService.IsGamepad()) {
				ltOn.SetActive(InputService.adaptiveControll.IsSelectSpell());
				ltOff.SetActive(!InputService.adaptiveControll.IsSelectSpell());
                for (int i = 0; i < spellsHelpers.Length; i++)
                {
                    spellsHelpers[i].alpha = InputService.adaptiveControll.IsSelectSpell() ? 1 : 0;
                }
			} else {
				ltOn.SetActive(false);
				ltOff.SetActive(false);
                for (int i = 0; i < spellsHelpers.Length; i++)
                {
                    spellsHelpers[i].alpha = 0;
                }
			}


            // The keyboard helper is switched only when its state disagrees with the current input
            // device.
            bool isGamepad = GameController.instance.inputService.IsGamepad();
            if ( isGamepad && keyboardHelper.activeSelf)
                keyboardHelper.SetActive(false);
            if (!isGamepad && !keyboardHelper.activeSelf)
                keyboardHelper.SetActive(true);

			// At most one press is handled per frame, checked in the order slot 1, 2, 3, then
			// special attack as 4; a 4 acts only if some slot has action 4.
			int pressedSpell = 0;
			if (InputService.adaptiveControll.WasSelectSpell1()) {
				pressedSpell = 1;
			} else if (InputService.adaptiveControll.WasSelectSpell2()) {
				pressedSpell = 2;
            } else if (InputService.adaptiveControll.WasSelectSpell3()) {
                pressedSpell = 3;
            } else if (InputService.adaptiveControll.WasSpecialAttack()) {
                pressedSpell = 4;
            }
            this.PressedSpell(pressedSpell);
        }
    }
}
