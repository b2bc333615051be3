/*
 * Garage screen that swaps mechs between one garage entity and the player's character slots.
 * Opening it with SetActive(true) rebuilds everything: the content list gets one card for the
 * garage's mech, and CreateMenus fills the slot menu with an entry for each player slot after the
 * first, each entry carrying a GarageData record. Picking an entry, by mouse or by gamepad through
 * a four-position highlight, calls GarageData.SetTo to trade the garage mech with that slot. The
 * destroy button empties the garage into the inventory. Both actions then call SetActive(true)
 * again to redraw, so mainGarage must be assigned before the window is opened.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SydaVio.UI.UISystem.Base;
using SydaVio.Entities.Constructions;
using SydaVio.Services;
using UnityEngine.UI;
using UnityEngine;
using SydaVio.Components.Character;
using SydaVio.Entities.Player;
using SydaVio.Core;

namespace SydaVio.UI.UISystem.Garage
{
    class GarageWindow : UIWindow
    {
        Transform content;
        Transform item_pref;
        Transform menuGarage;
        Transform menuSlots;

        /// <summary>
        /// Inactive templates cloned for menu entries; ClearActiveChild spares them because it
        /// removes only active children.
        /// </summary>
        Transform menuGarageItem;
        Transform menuSlotsItem;
        
        /// <summary>
        /// Garage whose mech is shown and swapped; it is read without a null check when the window
        /// opens.
        /// </summary>
        public GarageEntity mainGarage;
        GarageData CurrData;

        public override void Awake()
        {
            base.Awake();
            base.transform.Find("content-buttons/CloseButton").GetComponent<Button>().onClick.AddListener(this.CloseClick);

            content = base.transform.Find("List/Content");
            // menuGarage is looked up as the child named "MenuSlots" and menuSlots as
            // "MenuGarage"; all code below goes by the field names.
            menuGarage = base.transform.Find("MenuSlots");
            menuSlots = base.transform.Find("MenuGarage");
            // The garage popup starts hidden and is hidden again on every open.
            menuGarage.gameObject.SetActive(false);

            menuGarageItem = menuGarage.Find("AnyAction/Item");
            menuGarageItem.gameObject.SetActive(false);
            menuSlotsItem = menuSlots.Find("AnyAction/Item");
            menuSlotsItem.gameObject.SetActive(false);

            // The list card template stays inside Content but inactive; SetActive skips it when
            // clearing, and CreateItem clones it.
            item_pref = content.FindChild("Item");
            item_pref.gameObject.SetActive(false);

            // Both destroy buttons end up emptying mainGarage into the inventory and redrawing the
            // window.
            menuSlots.Find("DestroyButton").GetComponent<Button>().onClick.AddListener(()=> {
                SubMenuDestroyClick(menuSlots);
            });

            menuGarage.Find("DestroyButton").GetComponent<Button>().onClick.AddListener(() => {
               SubMenuDestroyClick(menuGarage); 
            });
        }

        /// <summary>
        /// Every input query in Update is made against this name, and SetActive pushes it as an
        /// input frame while the window is open.
        /// </summary>
        public string inputlayer = "GarageWindow";

        public void CloseClick()
        {
            this.SetActive(false);
        }

        /// <summary>
        /// Empties the garage into the inventory, then reopens through SetActive(true) so the list
        /// and menus are rebuilt from the new state.
        /// </summary>
        void SubMenuDestroyClick(Transform owner)
        {
            mainGarage.DestroyToInventory();
            SetActive(true);
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);

            if (mf != null)
            {
                mf.blocksRaycasts = flag;
            }

            // Pushed once even when SetActive(true) repeats, as it does after every swap or
            // destroy; the non-short-circuit & still evaluates ContainsFrame when flag is false.
            if (!GameController.instance.inputService.ContainsFrame(inputlayer) & flag)
            {
                GameController.instance.inputService.PushFrame(inputlayer);
            }
            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(inputlayer);
            }

            if (flag)
            {
                menuGarage.gameObject.SetActive(false);
                // Destroy takes effect at the end of the frame, so children keep their indices
                // while this loop runs; the inactive template is skipped.
                for (int index = 0; index < content.childCount; index++)
                {
                    Transform child = content.GetChild(index);
                    if (child != item_pref)
                    {
                        UnityEngine.Object.Destroy(child.gameObject);
                    }
                }
                // Exactly one card is built, numbered 1, showing either the garage mech's parts or
                // the empty-slot text.
                if (mainGarage.mech != null)
                {
                    MechMakerComponent component = mainGarage.mech.GetComponent<MechMakerComponent>();
                    CreateItem(
                        component,
                        mainGarage,
                         TranslationsDataBase.GetString("_GARAGE_IN_GARAGE", true), 
                        1,
                        true
                    );
                }
                else
                {
                    CreateItem(null,
                         mainGarage,
                         TranslationsDataBase.GetString("_GARAGE_IN_GARAGE", true),
                        1,
                        true
                    );
                }
                CreateMenus();
                // Each rebuild moves the highlight back to position 0, the destroy button.
                currButtinActive = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (currButtinActive == i) SelectButton(i);
                    else DeSelectButton(i);
                }
            }
        }

        /// <summary>
        /// Hides the garage popup when the list scrolls, since ToggleClickGarage places the popup
        /// at a list entry's position.
        /// </summary>
        void ScrollbarValueChange(float value)
        {
            if (menuGarage.gameObject.activeSelf) menuGarage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Slot 0 of GetAllSlots is skipped. With four slots, entries 1, 2 and 3 are created, each
        /// recording its slot index and mech; null slots are labelled as empty.
        /// </summary>
        public void CreateMenus()
        {
            // Both containers are emptied first; only active children are removed, so each
            // template survives.
            ClearActiveChild(menuGarage.Find("AnyAction"));
            ClearActiveChild(menuSlots.Find("AnyAction"));
            CharacterEntity[] chars = GameController.instance.playerEntity.GetComponent<PlayerManager>().GetAllSlots();
            for (int i = 1; i < chars.Length; i++)
            {
                if (chars[i] == null)
                {
                    CreateAndSetToAction(menuSlotsItem, menuSlots, null, null, i, false);
                }
                else
                {
                    CreateAndSetToAction(menuSlotsItem, menuSlots, chars[i].gameObject, null, i, false);
                }
            }
        }

        /// <summary>
        /// Right button closes and bottom button activates the highlighted entry. The D-pad moves
        /// the highlight through four fixed positions, wrapping from 3 to 0 going down and from 0
        /// to 3 going up.
        /// </summary>
        void Update()
        {
            if (GameController.instance.inputService.RightButtonWasPressed(inputlayer))
            {
                CloseClick();
            }

            if (GameController.instance.inputService.BottomButtonWasPressed(inputlayer))
            {
                Click();
            }

            if (GameController.instance.inputService.DPadDawnWasPressed(inputlayer))
            {
                currButtinActive++;
                if (currButtinActive >= 4) currButtinActive = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (currButtinActive == i) SelectButton(i);
                    else DeSelectButton(i);
                }
            }

            if (GameController.instance.inputService.DPadUpWasPressed(inputlayer))
            {
                currButtinActive--;
                if (currButtinActive < 0) currButtinActive = 3;
                for (int i = 0; i < 4; i++)
                {
                    if (currButtinActive == i) SelectButton(i);
                    else DeSelectButton(i);
                }
            }
        }

        /// <summary>
        /// Highlighted position 0-3: 0 is DestroyButton, and any other value is the AnyAction child
        /// at that index.
        /// </summary>
        public int currButtinActive = 0;

        /// <summary>
        /// The highlight is shown by making the image fully transparent (alpha 0); DeSelectButton
        /// restores alpha 1.
        /// </summary>
        void SelectButton(int select)
        {
            currButtinActive = select;
            Transform owner = this.menuSlots.Find("AnyAction");
            UnityEngine.UI.Image toselect = owner.GetChild(currButtinActive).GetComponent<UnityEngine.UI.Image>();
            if (currButtinActive == 0) toselect = menuSlots.Find("DestroyButton").GetComponent<UnityEngine.UI.Image>();
            toselect.color = new Color(1, 1, 1, 0);
        }

        void DeSelectButton(int select)
        {
            Transform owner = this.menuSlots.Find("AnyAction");
            UnityEngine.UI.Image toselect = owner.GetChild(select).GetComponent<UnityEngine.UI.Image>();
            if (select == 0) toselect = menuSlots.Find("DestroyButton").GetComponent<UnityEngine.UI.Image>();
            toselect.color = new Color(1, 1, 1, 1);
        }

        /// <summary>
        /// Position 0 empties the garage; any other position treats the AnyAction child at that
        /// index as a clicked slot entry.
        /// </summary>
        void Click()
        {
            if (currButtinActive == 0)
            {
                SubMenuDestroyClick(null);
            }
            else
            {
                Transform owner = this.menuSlots.Find("AnyAction");
                SubMenuAnyActionClick(owner.GetChild(currButtinActive).gameObject);
            }
        }

        /// <summary>
        /// Clones pref under parent's AnyAction and labels it with the index; for example, index 2
        /// gives "2. " followed by the mech's GameObject name. The attached GarageData records the
        /// garage when garage is true, or else the slot mech and index that SetTo needs. Clicking
        /// the entry runs the swap.
        /// </summary>
        public void CreateAndSetToAction(Transform pref, Transform parent, GameObject mech, GarageEntity garageEntity, int index, bool garage)
        {
            GameObject item = GameObject.Instantiate(pref.gameObject);
            item.transform.parent = parent.Find("AnyAction");
            item.SetActive(true);
            if (mech == null)
                item.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = index + ". " + TranslationsDataBase.GetString("_GARAGE_EMPTY_SLOT", true);
            else
            {
                item.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = index + ". " + GetMechName(mech);
            }
            GarageData dataToSwap = item.AddComponent<GarageData>();
            if (garage) dataToSwap.mechGarage = garageEntity;
            else
            {
                dataToSwap.mechSlot = mech;
                dataToSwap.mechSlotIndex = index;
            }
            item.GetComponent<Button>().onClick.AddListener(()=> {
                SubMenuAnyActionClick(item);
            });
        }

        /// <summary>
        /// The clicked object must carry the GarageData that CreateAndSetToAction attaches; after
        /// the swap the whole window is redrawn.
        /// </summary>
        void SubMenuAnyActionClick(GameObject owner)
        {
            GarageData dataClick = owner.GetComponent<GarageData>();
            dataClick.SetTo(mainGarage);
            SetActive(true);
        }

        /// <summary>
        /// Removes active children only, leaving inactive templates in place; destruction happens
        /// at frame end, so indices stay valid during the loop.
        /// </summary>
        void ClearActiveChild(Transform obj)
        {
            for (int index = 0; index < obj.childCount; index++)
            {
                Transform child = obj.GetChild(index);
                if (child.gameObject.activeSelf)
                {
                    UnityEngine.Object.Destroy(child.gameObject.gameObject);
                }
            }
        }


        /// <summary>
        /// Clones the list template into the same parent at anchored position zero. With a maker,
        /// each part icon comes from MechDetailService for the mech type and the fitted part.
        /// Without one, the template's icons stay and the name reads as an empty slot.
        /// </summary>
        void CreateItem(MechMakerComponent maker, GarageEntity garageEntity, string action_text, int index, bool garage)
        {
            MechDetailService svc = GameController.instance.serviceManager.GetService<MechDetailService>();
            
            GameObject item = GameObject.Instantiate(item_pref.gameObject);
            item.transform.parent = item_pref.parent;
            item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            item.SetActive(true);

            Image body = item.transform.FindChild("Body").GetComponent<Image>();
            Image head = item.transform.FindChild("Head").GetComponent<Image>();
            Image hand = item.transform.FindChild("Hand").GetComponent<Image>();
            Image leg = item.transform.FindChild("Leg").GetComponent<Image>();
            Text name = item.transform.Find("Header/header-text").GetComponent<Text>();
            
            if (maker != null)
            {
                body.sprite = svc.GetIconOff(maker.MechType, maker.GetBody(), MechDetailService.DetailType.Body);
				head.sprite = svc.GetIconOff(maker.MechType, maker.GetHead(), MechDetailService.DetailType.Head);
				hand.sprite = svc.GetIconOff(maker.MechType, maker.GetHands(), MechDetailService.DetailType.Hand);
				leg.sprite =  svc.GetIconOff(maker.MechType, maker.GetLegs(), MechDetailService.DetailType.Leg);
                name.text = index + ". " + GetMechName(maker.gameObject);
            }
            else
            {
                name.text = index + ". " + TranslationsDataBase.GetString("_GARAGE_EMPTY_SLOT", true);
            }
        }

        /// <summary>
        /// Shows the garage popup at the toggle's parent position, copies the toggle's GarageData
        /// onto the popup (adding the component on first use) and hides the slot popup; turning the
        /// toggle off only hides the popup.
        /// </summary>
        void ToggleClickGarage(Toggle togle, bool flag)
        {
            if (flag)
            {
                menuGarage.GetComponent<RectTransform>().position = togle.transform.parent.position; 
                GarageData info = togle.gameObject.GetComponent<GarageData>();
                if(info != null)
                {
                    GarageData temp = menuGarage.GetComponent<GarageData>();
                    if (temp == null) temp = menuGarage.gameObject.AddComponent<GarageData>();
                    temp.mechGarage = info.mechGarage;
                    temp.mechSlot = info.mechSlot;
                    temp.mechSlotIndex = info.mechSlotIndex;
                }
                menuGarage.gameObject.SetActive(true);
                menuSlots.gameObject.SetActive(false);
            }
            else
            {
                menuGarage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Mirror of ToggleClickGarage for the slot popup: it is shown at the toggle's parent with
        /// the GarageData copied, while the garage popup is hidden.
        /// </summary>
        void ToggleClickSlot(Toggle togle, bool flag)
        {
            if(flag)
            {
                menuSlots.GetComponent<RectTransform>().position = togle.transform.parent.position;
                GarageData info = togle.gameObject.GetComponent<GarageData>();
                if(info != null )
                {
                    GarageData temp = menuSlots.GetComponent<GarageData>();
                    if(temp == null) temp = menuSlots.gameObject.AddComponent<GarageData>();
                    temp.mechGarage = info.mechGarage;
                    temp.mechSlot = info.mechSlot;
                    temp.mechSlotIndex = info.mechSlotIndex;
                }
                menuSlots.gameObject.SetActive(true);
                menuGarage.gameObject.SetActive(false);
            }
            else
            {
                menuSlots.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The display name is the GameObject name as it stands.
        /// </summary>
        public string GetMechName(GameObject mech)
        {
            return mech.name;
        }
    }

    /// <summary>
    /// Record of what a menu entry refers to: a slot mech with its index, or a garage.
    /// mechSlotIndex stays -1 unless the entry was made for a slot, and both methods branch on it.
    /// </summary>
    class GarageData : MonoBehaviour
    {
        public GameObject mechSlot;

        public GarageEntity mechGarage;
        public int mechSlotIndex = -1;

        /// <summary>
        /// For a slot entry holding a mech, the mech goes to the inventory and the slot is removed
        /// from the player; the second argument tells PlayerManager whether it was the current
        /// slot. Otherwise the garage, if set, is emptied.
        /// </summary>
        internal void DeleteMech()
        {
            if (mechSlot != null && mechSlotIndex > -1)
            {
                MechMakerComponent mechObj = mechSlot.GetComponent<MechMakerComponent>();
                mechObj.DestroyToInventory();

                PlayerManager playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();

                playerManager.Remove(mechSlotIndex, playerManager.GetCurrentSlotId() == mechSlotIndex);
            }
            else
            {
                if (mechGarage != null)
                {
                    mechGarage.DestroyToInventory();
                }
            }
        }

        /// <summary>
        /// Swaps the garage mech with this slot and does nothing for index -1. Example: the garage
        /// holds A and slot 2 holds B. The garage's reference to A is taken and cleared, whatever
        /// RemoveGet returns for slot 2 goes to the garage, and slot 2 is rebuilt from A. With an
        /// empty garage, nothing is created for the slot.
        /// </summary>
        internal void SetTo(GarageEntity data_click)
        {
            if(mechSlotIndex > -1)
            {
                GameEntity gameEntity = data_click.mech;
                data_click.mech = null;
                PlayerManager playerManager = GameController.instance.playerEntity.GetComponent<PlayerManager>();
                var entity = playerManager.RemoveGet(mechSlotIndex, playerManager.GetCurrentSlotId() == mechSlotIndex, true);
                if (entity != null)
                    data_click.SetToSlot(entity);
                if (gameEntity != null) {
                    playerManager.CreateFromDoll(gameEntity.gameObject, mechSlotIndex);
                }
            }
        }
    }
}
