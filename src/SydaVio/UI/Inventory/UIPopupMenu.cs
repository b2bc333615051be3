/*
 * Provides a context popup of actions, each a label with an Execute step, shown in slot objects
 * under a child named "list". Awake turns each list child into a slot ordered by sibling index,
 * and Show fills the first actions.Length slots, moves the window and pushes the "inventorypopup"
 * input frame. Selection is held in currentAction: slots report pointer enter, exit and down to
 * the menu, and the D-pad drives the same selection. Running an action closes the menu afterward;
 * a click outside the window or the right button also closes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using SydaVio.Core;

namespace SydaVio.UI.Inventory
{
    public class UIPopupAction
    {
        public string text;

        public UIPopupAction(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The base action does nothing when executed; subclasses supply the behaviour.
        /// </summary>
        public virtual void Execute() { }
    }

    public class UIDelegatePopupAction : UIPopupAction
    {

        private UIPopupActionExecuteDelegate callback;

        public UIDelegatePopupAction(string text, UIPopupActionExecuteDelegate callback)
            : base(text)
        {
            this.callback = callback;
        }
        public override void Execute()
        {
            base.Execute();
            // Runs after the base Execute, which is empty.
            callback();
        }
    }













    /// <summary>
    /// One slot of the popup; it forwards pointer events to its popupMenu, which must be set before
    /// any event arrives, as UIPopupMenu.Awake does.
    /// </summary>
    public class UIPopupMenuItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        private Text text;
        private CanvasGroup group;
        private Image image;
        public UIPopupMenu popupMenu;
        private Outline outline;

        public void Awake()
        {
            text = GetComponentInChildren<Text>();
            // The CanvasGroup is added here so that Toggle can switch interactivity and raycast
            // blocking.
            group = gameObject.AddComponent<CanvasGroup>();
            this.image = GetComponent<Image>();
            this.outline = text.gameObject.GetComponent<Outline>();
        }

        public void Toggle(bool flag)
        {
            group.interactable = flag;
            group.blocksRaycasts = flag;
            // Deactivating the whole object also stops pointer events from reaching a hidden slot.
            gameObject.SetActive(flag);
        }

        public void Select(bool flag)
        {
            // An unselected slot shows mid-grey text, with the outline and background image off.
            text.color = flag ? Color.white : new Color(0.5f, 0.5f, 0.5f);
            this.outline.enabled = flag;
            this.image.enabled = flag;
        }

        public void SetText(string text)
        {
            this.text.text = text.ToUpper();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover in selects this slot and hover out deselects it, both through the menu so
            // currentAction stays in step.
            popupMenu.OnSelectRequest(this, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            popupMenu.OnSelectRequest(this, false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Pressing a slot executes the menu's current action, which hover has normally just
            // set to this slot.
            popupMenu.OnExecuteAction();
        }
    }
    public class UIPopupMenu : MonoBehaviour
    {
        const string input_layer = "inventorypopup";

        /// <summary>
        /// Sorted by sibling index in Awake, so slot i displays action i.
        /// </summary>
        private UIPopupMenuItem[] menuItems;
        public bool isVisible;

        UIPopupAction[] actions;

        private Text itemname;
        private Text discription;
        public void Awake()
        {
            var list = transform.FindChild("list");
            // Every child of "list" becomes a slot, so the child count limits how many actions
            // Show can take.
            for (int i = 0; i < list.childCount; i++)
            {
                var comp = list.GetChild(i).gameObject.AddComponent<UIPopupMenuItem>();

            }
            menuItems = GetComponentsInChildren<UIPopupMenuItem>();
            // Links each slot back to this menu and hides it until Show fills it.
            menuItems.ToList().ForEach(x => { x.popupMenu = this; x.Toggle(false); });

            // Reorders the slots to hierarchy order, so the indices used by Show, MoveAction and
            // OnSelectRequest follow the on-screen order.
            menuItems = menuItems.OrderBy(x => x.transform.GetSiblingIndex()).ToArray();

            itemname = transform.FindChild("item_name").GetComponent<Text>();
            discription = transform.FindChild("discription").GetComponent<Text>();
            // The menu starts hidden, and its input frame is removed.
            Toggle(false);
        }


        public void Toggle(bool flag)
        {
            isVisible = flag;
            //Toggle Control in input layer
            if(flag && !GameController.instance.inputService.ContainsFrame(input_layer) )
            {
                // The frame is pushed only if absent, so calling Show while the menu is open does
                // not stack a second frame.
                GameController.instance.inputService.PushFrame(input_layer);
            }

            if(!flag)
            {
                GameController.instance.inputService.RemoveFrame(input_layer);
            }


            var g = GetComponent<CanvasGroup>();

            g.alpha = flag? 1: 0;
            g.interactable = flag;
            g.blocksRaycasts = flag;
        }
        /// <summary>
        /// -1 means no action is selected; OnExecuteAction does nothing then.
        /// </summary>
        int currentAction = -1;

        public void Update()
        {
            // On any left click, the menu closes unless its own root object is among the UI hits
            // under the cursor.
            if (Input.GetMouseButtonDown(0))
            {
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                PointerEventData p = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                EventSystem.current.RaycastAll(p, raycastResults);

                var cast = raycastResults.Select(x=>x.gameObject).Contains(gameObject);
                //Check if clicked outside windows, the close
                if (!cast)
                    Toggle(false);
            }





            if (GameController.instance.inputService.RightButtonWasPressed(input_layer))
            {
                Toggle(false);
            }
            if (GameController.instance.inputService.DPadDawnWasPressed(input_layer))
            {
                // Down moves to the next action and up to the previous one, wrapping at both ends.
                MoveAction(1);
            }
            else
            if (GameController.instance.inputService.DPadUpWasPressed(input_layer))
            {
                MoveAction(-1);
            }

            if (GameController.instance.inputService.BottomButtonWasPressed(input_layer))
            {
                OnExecuteAction();
            }
        }

        /// <summary>
        /// Moves the selection with wraparound over the current actions. With 3 actions, 2 + 1
        /// gives 0 and 0 - 1 gives 2.
        /// </summary>
        public void MoveAction(int change)
        {
            currentAction += change;
            if (currentAction < 0) currentAction = actions.Length - 1;

            if (currentAction >= actions.Length)
                currentAction = 0;

            OnSelectRequest(menuItems[currentAction], true);
        }
        
        public void Show(UIPopupAction[] actions, Vector3 position, string itemname, string discription)
        {
            this.actions = actions;

            currentAction = -1;

            transform.position = position;

            // All slots are hidden first, so slots left over from a longer previous list do not
            // stay visible.
            menuItems.ToList().ForEach(x => x.Toggle(false));

            // Show expects at least one action and no more actions than slots, since slot i is
            // used for action i and slot 0 is selected below.
            for (int i = 0; i < actions.Length; i++)
            {
                var temp = i;
                menuItems[temp].SetText(actions[i].text);
                menuItems[temp].Select(false);
                menuItems[temp].Toggle(true);
            }
            currentAction = 0;
            // The first action is selected on open, so the confirm button works without any
            // navigation.
            OnSelectRequest(menuItems[0], true);

            Toggle(true);

            this.discription.text = discription;
            this.itemname.text = itemname;
        }

        public void OnExecuteAction()
        {
            if (currentAction > -1)
            {
                // The action runs before the menu closes; Toggle(false) then removes the input
                // frame.
                actions[currentAction].Execute();
                Toggle(false);
            }
        }


        /// <summary>
        /// Clears every highlight before a select and records the item's index even on deselect.
        /// After hover out, currentAction still points at that slot and confirm still runs its
        /// action, though nothing is highlighted.
        /// </summary>
        public void OnSelectRequest(UIPopupMenuItem item, bool flag)
        {
            if (flag && currentAction > -1)
            {
                //Reset old
                menuItems.ToList().ForEach(x => x.Select(false));
            }
            currentAction = Array.IndexOf(menuItems, item);



            item.Select(flag);
        }


    }
}
