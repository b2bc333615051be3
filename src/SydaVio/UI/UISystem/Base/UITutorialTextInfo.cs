/*
 * Shows a tutorial text window that pauses the game and owns the "tutorial" input frame while
 * open. Show sets translated text and opens it. The bottom button closes it at once, and the next
 * button closes it after half a second, clears the text and sets the player controller's lockTime.
 * A Continue button, visible only when the loaded world's uuid equals "tutorial", waits half a
 * second, creates two mech slots with base parts, adds three items to the inventory and travels to
 * another world.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using SydaVio.Core;


namespace SydaVio.UI.UISystem.Base
{
    class UITutorialTextInfo : UIWindow
    {
        public const string inputlayer = "tutorial";

        public Text text;
        public Button closeButton;

        public void Awake()
        {
            // base.Awake creates the controls dictionary and the CanvasGroup reference that
            // SetActive uses.
            base.Awake();

            // The parts are found by global name, so they must be active in the scene when Awake
            // runs.
            text = GameObject.Find("tutorial-text").GetComponent<Text>();
            closeButton = GameObject.Find("next-button").GetComponent<Button>();

            closeButton.onClick.AddListener(Close);

            text.text = "";

            Button continueToMenu = GameObject.Find("Continue").GetComponent<Button>();

            continueToMenu.onClick.AddListener(() =>
            {
                GameController.instance.StartCoroutine(OnContinueClickCoroutine());
            });

            // Continue is shown only when the loaded world's uuid equals this class's input layer
            // name.
            continueToMenu.gameObject.SetActive(GameController.instance.worldLoadInfo.uuid == inputlayer);
        }


        /// <summary>
        /// Runs on GameController's instance, so the coroutine keeps going even if this window's
        /// object is deactivated during the wait.
        /// </summary>
        public IEnumerator OnContinueClickCoroutine()
        {
            yield return new WaitForSeconds(0.5f);

            var playerManager = GameController.instance.playerEntity.GetComponent<SydaVio.Components.Character.PlayerManager>();

            // CreateSlot returns an index, and GetSlot uses it to reach the new slot's
            // MechMakerComponent.
            int index_slot = playerManager.CreateSlot("IronMech_1", false);
            var makerComponent = playerManager.GetSlot(index_slot).GetComponent<SydaVio.Components.Character.MechMakerComponent>();
            makerComponent.SetBody("Base");
            makerComponent.SetHands("Base");
            makerComponent.SetHead("Base");
            makerComponent.SetLegs("Base");

            index_slot = playerManager.CreateSlot("StoneMech_1", false);
            makerComponent = playerManager.GetSlot(index_slot).GetComponent<SydaVio.Components.Character.MechMakerComponent>();
            makerComponent.SetBody("Base");
            makerComponent.SetHands("Base");
            makerComponent.SetHead("Base");
            makerComponent.SetLegs("Base");

            GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem("WoodMech_1_Sword", 1, null, "inventory");
            GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem("StoneMech_1_Molot", 1, null, "inventory");
            GameController.Service<SydaVio.Extensions.Components.Inventory.InventoryService>().AddItem("IronMech_1_Saw", 1, null, "inventory");

            // The world change happens only after the slots and items are set up.
            SydaVio.Main.Helpers.MegaConsole.TravelToWorld("data/config/worlds/demo.xml", "Talsacentavr-303");
        }

        public IEnumerator OnCloseClickCoroutine()
        {
            yield return new WaitForSeconds(0.5f);

            text.text = "";
            SetActive(false);
            // A 0.4 lockTime is set on the current character's controller when the window closes
            // this way.
            GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<SydaVio.Components.ControlSystem.PlayerController>().lockTime = 0.4f; 
        }


        private void Close()
        {
            GameController.instance.StartCoroutine(OnCloseClickCoroutine());
        }


        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
            mf.blocksRaycasts = flag;

            // The game is paused while the window is open and resumed when it closes.
            GameController.Pause(flag);

            if (flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }
            else
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }

        }


        public void Show(string str)
        {

			text.text = TranslationsDataBase.GetString( str );
            SetActive(true);
        }

        public void Update()
        {
            // The bottom button closes at once through SetActive, skipping the delay, the text
            // reset and the lockTime set by the next button.
            if (GameController.instance.inputService.BottomButtonWasPressed(inputlayer))
            {
                SetActive(false);
            }



        }
    }
}
