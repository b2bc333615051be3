/*
 * Extends the garage so it can build mechs. With nothing parked, interaction moves the player to
 * slot 0 and opens the mech-maker window, wired to this building's camera and doll anchors. With a
 * parked mech, it equips it into a free slot as the garage does from slot 0, also raising
 * MECHMAKER_EQUIP events and tutorial cards. OnUpdate additionally turns a child light on at night
 * and off by day.
 */
using SydaVio.Components.ControlSystem;
using SydaVio.Components.Character;
using SydaVio.Components.Nature;
using SydaVio.Core;
using SydaVio.DamageSystem.Components;
using SydaVio.Entities;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.UI.UISystem.MechMaker;
using UnityEngine;

namespace SydaVio.Entities.Constructions
{
    public class MechMakerEntity: GarageEntity
    {
        /// <summary>
        /// Tracks the light state so SetActive is called only when day and night change.
        /// </summary>
        private bool isLightEnabled = false;
        private GameObject light;

		private Transform CameraPosition;

        public override void Awake() {
            base.Awake();
            // A child named "Light" must exist, or reading its gameObject fails.
            light = transform.FindChild("Light").gameObject;
            gameObject.AddComponent<InteractReceiverComponent>();

			CameraPosition = transform.FindChild("CameraPosition");
        }

        public override void OnInteract()
        {
			if (mech == null) {
				var lastSlotId = GameController.instance.playerEntity.GetComponent<PlayerManager> ().GetCurrentSlotId ();
				// The slot id from before the switch to slot 0 is handed to the window as
				// previousSlotId.
				GameController.instance.playerEntity.GetComponent<PlayerManager> ().ChangeSlot (0, false, false);

				var window = GameController.Service<UIWindowServices> ().GetWindowByName ("mech-maker") as MechMakerWindow;
				window.CameraPosition = CameraPosition;
				window.mechMakerDollControl.DollPosition = DollPosition;

				window.SetActive (true);

				// With garbage slots present, the window opens on tab 1.
				if (GameController.instance.playerEntity.playerManager.GetGarbageSlots ().Length > 0) {
					window.GetControl<MechMakerTabWindow> ().SelectTab (1);
				}

				window.previousSlotId = lastSlotId;

				var folowTarget = GameController.instance.playerEntity.GetCurrentCharacter ();

				var damageEffect = folowTarget.GetComponent<DamageEffectProcessor> ();
				if (damageEffect) {
					damageEffect.StopAllEffects ();
					damageEffect.OnUpdate ();
					damageEffect.OnUpdate ();
				}

				GameController.Service<TutorialNarrativeService> ().PushCardOnce ("tutorial-mechmaker"); 
			} else {
				var playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager> ();

				// A negative id means every slot is taken, so the mech stays parked.
				var slotid = playerManager.GetEmptySlotId ();

				if (slotid < 0) {
					GameController.Service<LevelNotificationService> ().ShowInstant ("", T._ ("_MECHMAKER_NO_SLOT"), 3);
					return;
				}

				GlobalEvents.Execute ("MECHMAKER_EQUIP");
				GameController.Service<QuestSystem.QuestSystem> ().ProcessEvent ("MECHMAKER_EQUIP");

				GameController.Service<SpellSystemService> ().StopAll ();

				playerManager.GetSlot (0).GetComponent<Components.ControlSystem.PlayerController> ().FlushActions ();
				GameController.Service<LevelNotificationService> ().ShowInstant ("", T._ ("_GARAGE_EQUIPPED"), 3);
				// The same equip sequence as the garage's slot-0 branch; clearing mech afterwards
				// makes the next interaction open the window.
				playerManager.CreateFromDoll (mech.gameObject, slotid);
				playerManager.Select (slotid, true);
				playerManager.GetSlot (-1).GetComponent<Animator> ().enabled = true;
				playerManager.GetSlot (-1).UpdateEquipment ();

				mech = null;

				// With more than two active slots, the autopilot tutorial card is pushed.
				if (playerManager.GetActiveSlots (true).Length > 2) { 
					GameController.Service<TutorialNarrativeService> ().PushCardTwice ("mech_autopilot");
                }

                GameController.Service<TutorialNarrativeService>().PushMechInfo(playerManager.GetSlot(slotid));

            }
        }

        public override void OnUpdate()
        {
			base.OnUpdate ();

            // Each branch returns after flipping, so at most one change happens per update.
            if (isLightEnabled && !GameController.Service<DayTimeService>().IsNight())
            {
                isLightEnabled = false;
                light.SetActive(false);
                return;
            }

            if (!isLightEnabled && GameController.Service<DayTimeService>().IsNight())
            {
                isLightEnabled = true;
                light.SetActive(true);
                return;
            }
        } 

        /// <summary>
        /// Both overrides are empty; OnReset does not call the base method.
        /// </summary>
        public override void OnReset() {
        }

        public void BaseUpgrade(){
        }
    }
}
