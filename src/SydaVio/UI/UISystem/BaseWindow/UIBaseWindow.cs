/*
 * Runs the base building window. Awake builds its controls from fixed child paths. Opening it
 * takes an input frame, records where the player stood, focuses the building list and locks the
 * current character's PlayerController; closing it gives the frame back and unlocks the character.
 * While the window is open, Update shuts it once the player has walked m_DistanceToClose units
 * away from that spot.
 */
using SydaVio.Components.ControlSystem;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.BaseWindow
{
	class UIBaseWindow : UIWindow
	{
		public const string inputlayer = "UIBaseWindow"; 		

		override public void Awake() {
			base.Awake();		

			// Context Buttons
			UIContextButtonPanel buttons = CreateControl<UIContextButtonPanel>("content-buttons");

            UIBuildingList buildingList = CreateControl<UIBuildingList>("content/left/list/container/Panel");            
            UIBuildingDescriptionControl buildingDescription = CreateControl<UIBuildingDescriptionControl>("content/right/description/Text");
            UIBuildingNameControl buildingName = CreateControl<UIBuildingNameControl>("content/right/header/header-text");
            UIBuildingRequiredComponents buildingRequiredComponents = CreateControl<UIBuildingRequiredComponents>("content/right/components/container");
		}

        /// <summary>
        /// Compared with &gt;=, so the window already closes at exactly 7 units from the start
        /// position.
        /// </summary>
        int m_DistanceToClose = 7;

		// Cached Variables
        Vector3 m_StartPosition;

		public void Update() {
            if (Vector3.Distance(m_StartPosition, GameController.instance.playerEntity.transform.position) >= m_DistanceToClose) {
                SetActive(false);
            }            
		}

		public override void SetActive(bool flag) {									
			base.SetActive(flag);		

			// The frame is only pushed if it is missing, so calling SetActive(true) on an open
			// window does not stack a second copy of the layer.
			if (!GameController.instance.inputService.ContainsFrame(inputlayer) && flag) {
				GameController.instance.inputService.PushFrame(inputlayer);
			}

			if (!flag) {
				GameController.instance.inputService.RemoveFrame(inputlayer);
			}

            if (flag) {
                m_StartPosition = GameController.instance.playerEntity.transform.position;
                SetFocus(GetControl<UIBuildingList>());
            }

            // Lock mirrors flag, so the character stays frozen for as long as the window is open.
            if (GameController.instance.playerEntity != null) {
                PlayerController playerController = GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>();
                if (playerController != null) {
                    playerController.Lock = flag;
                }
            }
		}
	}
}
