/*
 * Shows the options of the selected options tab and lets the player change their values with mouse
 * buttons or a gamepad. The controller listens for the tab-changed global event, retitles the
 * panel and hands that tab's bindings to the list. The list reuses a fixed pool of item components
 * built from its child transforms, shows one item per binding and keeps a wrapping selection
 * index. Each item steps through its binding's allowed values, clamped at both ends, and either
 * writes the value straight to the binding or queues it on the options window. Item changes raise
 * the option-changed event, which the window uses to switch its context buttons.
 */
using System;
using SydaVio.Core;
using SydaVio.UI.UISystem.Base;
using SydaVio.Profile;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.UI.UISystem.OptionsMenu
{
    class UIOptionsController : UIControl
    {
        private UnityEngine.UI.Text header;

        #region Init
        public override void Awake()
        {
            base.Awake();
            this.header = transform.FindChild("header/Text").GetComponent<UnityEngine.UI.Text>();
            // The tab control raises this event with the chosen tab's id as its first argument,
            // and the cast expects a string there.
            GlobalEvents.AttachToEvent(UIOptionsTab.EVENT_TAB_CHANGED, (s, objects) => { this.OnTabSelected((string) objects[0]);});
        }
        #endregion

        // EVENTS

        public void OnTabSelected(string owner)
        {
            Setup(owner);
        }

        /// <summary>
        /// The tag is used twice: it is translated for the header text and passed to OptionsManager
        /// to pick the bindings the list shows.
        /// </summary>
        public void Setup(string tag)
        {
            this.header.text = T._(tag);
            GetControl<UIOptionsList>().Setup(OptionsManager.GetPossibleOptions(tag));
        }

        public override void SetActive(bool flag)
        {
            base.SetActive(flag);
        }
    }

    public class UIOptionsList : UIControl
    {
        /// <summary>
        /// Index into listItems of the highlighted row. MoveSelected wraps it, so stepping past the
        /// last visible row returns to row 0.
        /// </summary>
        private int selectedIdx = 0;
        /// <summary>
        /// Number of rows filled by the last Setup. Rows past it stay hidden and are left out of
        /// ClearSelection.
        /// </summary>
        private int currentCount = 0;
        /// <summary>
        /// Latch for stick input. It is set after one step and cleared only when the stick falls
        /// back under 0.2, so a held stick moves one row rather than one per frame.
        /// </summary>
        private bool isStickMoved = false;

        private UIOptionsListItem[] listItems;

        #region Init
        private UIOptionsListItem CreateItem(Transform parent)
        {
            var listItem = parent.gameObject.AddComponent<UIOptionsListItem>();
            listItem.gameObject.SetActive(false);

            return listItem;
        }

        /// <summary>
        /// Builds a fixed pool with one hidden item per child transform. Setup reuses this pool, so
        /// a tab can show at most as many options as the list has children; a longer bindings array
        /// would index past the pool.
        /// </summary>
        public override void Awake()
        {
            var trans = transform;

            listItems = new UIOptionsListItem[trans.childCount];
            for (int i = 0; i < trans.childCount; i++)
            {
                var child = trans.GetChild(i);
                this.listItems[i] = this.CreateItem(child);
            }

        }
        #endregion

        public void Clear()
        {
            for (int i = 0; i < listItems.Length; i++)
            {
                this.listItems[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With a gamepad every visible row is dimmed, so only the row MoveSelected re-highlights
        /// stands out. With mouse and keyboard every visible row is drawn at full alpha instead.
        /// </summary>
        public void ClearSelection()
        {
            var input = Libs.Input.InputService.instance;

            var tabs = currentCount;

            for (int i = 0; i < tabs; i++)
            {
                if (input.IsGamepad())
                {
                    this.listItems[i].SetSelected(false);
                }
                else
                {
                    this.listItems[i].SetSelected(true);
                }
            }
        }

        /// <summary>
        /// Clear hides every row first, so rows left over from a tab with more options do not stay
        /// visible. mainWindow is given to every pooled item, not only the shown ones.
        /// </summary>
        public void Setup(OptionBinding[] bindings)
        {
            Clear();

            for (int i = 0; i < this.listItems.Length; i++)
            {
                this.listItems[i].mainWindow = this.mainWindow as UIOptionsWindow;
            }

            for (int i = 0; i < bindings.Length; i++)
            {

                this.listItems[i].gameObject.SetActive(true);
                this.listItems[i].Init(bindings[i]);
            }

            currentCount = bindings.Length;

            selectedIdx = 0;

            // Highlights the first row. A dv of 0 only normalises the index without moving it.
            this.MoveSelected(0);
        }

        public void Update()
        {
            if (Libs.Input.InputService.instance.IsGamepad())
            {
                ProcessGamepadNavigation();
            }
        }

        public void ProcessGamepadNavigation()
        {
            var stickCoord = Libs.Input.InputService.instance.LeftStickValues("optionswindow");
            // Inside the 0.2 dead zone, D-pad presses replace the stick axes. If up and down are
            // both pressed in one frame, the later up check wins with z = 1.
            if (stickCoord.magnitude < 0.2f)
            {
                if (Libs.Input.InputService.instance.DPadDawnWasPressed("optionswindow"))
                {
                    stickCoord.z = -1;
                }
                if (Libs.Input.InputService.instance.DPadLeftWasPressed("optionswindow"))
                {
                    stickCoord.x = -1;
                }
                if (Libs.Input.InputService.instance.DPadRightWasPressed("optionswindow"))
                {
                    stickCoord.x = 1;
                }
                if (Libs.Input.InputService.instance.DPadUpWasPressed("optionswindow"))
                {
                    stickCoord.z = 1;
                }
            }

            // Vertical movement is tested first, so a diagonal such as x = 0.5, z = 0.45 moves the
            // row rather than the value. Up (positive z) goes to the previous row.
            if(stickCoord.magnitude > 0.4f && !this.isStickMoved)
            {
                if (stickCoord.z > 0.4f)
                {
                    
                    MoveSelected(-1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
                else if (stickCoord.z < -0.4f)
                {
                    MoveSelected(1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
                else if (stickCoord.x > 0.4f)
                {
                    if (selectedIdx > -1)
                    {
                        listItems[selectedIdx].MoveChoice(1);
                        AudioHelper.PostEvent("Play_MenuPressButton");
                    }
                }
                else if (stickCoord.x < -0.4f)
                {
                    if (selectedIdx > -1)
                    {
                        listItems[selectedIdx].MoveChoice(-1);
                        AudioHelper.PostEvent("Play_MenuPressButton");
                    }
                }

                isStickMoved = true;
            }
            else if(stickCoord.magnitude < 0.2f)
            {
                isStickMoved = false;
            }
        }

        /// <summary>
        /// Wraps at both ends. With 5 rows, index 4 plus 1 gives 5, which becomes 0, and index 0
        /// minus 1 gives -1, which becomes 4.
        /// </summary>
        public void MoveSelected(int dv)
        {
            this.ClearSelection();

            this.selectedIdx += dv;
            if (selectedIdx < 0) selectedIdx = currentCount - 1;
            if (selectedIdx >= currentCount) selectedIdx = 0;

            this.listItems[selectedIdx].SetSelected(true);
        }
    }

    public class UIOptionsListItem : MonoBehaviour
    {
        public const string EVENT_OPTION_CHANGED = "EVENT_OPTION_CHANGED";

        private UnityEngine.UI.Text header, choice;
        private UnityEngine.UI.Button left, right;
        private CanvasGroup canvasGroup;


        #region Init
        private string[] possibleValues;
        private string currentValue;



        public UIOptionsWindow mainWindow;
        public OptionBinding binding;

        public string title;

        public void Awake()
        {
            this.header = transform.FindChild("title").GetComponent<UnityEngine.UI.Text>();
            this.choice = transform.FindChild("switcher/title").GetComponent<UnityEngine.UI.Text>();
            this.left = transform.FindChild("switcher/left").GetComponent<UnityEngine.UI.Button>();
            this.right = transform.FindChild("switcher/right").GetComponent<UnityEngine.UI.Button>();

            this.left.onClick.AddListener(OnLeftClick);
            this.right.onClick.AddListener(OnRightClick);

            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void OnRightClick()
        {
            MoveChoice(1);
            AudioHelper.PostEvent("Play_MenuPressButton");
        }

        public void OnLeftClick()
        {
            MoveChoice(-1);
            AudioHelper.PostEvent("Play_MenuPressButton");
        }

        public void MoveChoice(int dv)
        {
            // Unlike row selection, this clamps instead of wrapping. With values A, B, C and
            // current C, dv = 1 gives index 3, which is clamped back to 2. A current value missing
            // from the array gives IndexOf -1, so any dv of 1 or less lands on the first value.
            int idx = Array.IndexOf(possibleValues, currentValue);
            idx += dv;

            if (idx < 0)
            {
                idx = 0;
            }

            if (idx >= possibleValues.Length)
            {
                idx = possibleValues.Length - 1;
            }

            currentValue = possibleValues[idx];
            // Delayed bindings only record the choice in the window's queue, which is applied when
            // the window is applied and closed. All other bindings take effect at once, and the
            // window's snapshot undoes them on discard.
            if (binding.IsDelay())
            {
                this.mainWindow.AddDelay(binding, currentValue);
            }
            else
            {
                this.binding.SetValue(currentValue);
            }

            this.UpdateOption();

            // The event fires for any nonzero dv, including a step clamped at an end that leaves
            // the value unchanged.
            if (dv != 0)
            {
                GlobalEvents.Execute(EVENT_OPTION_CHANGED);
            }
        }

        /// <summary>
        /// Must run before MoveChoice, which reads the binding and possibleValues set here.
        /// </summary>
        public void Init(OptionBinding binding)
        {
            this.title = binding.attribute.GetName();
            this.header.text = T._(title);

            this.binding = binding;
            this.possibleValues = binding.attribute.GetPossibleValues();
            this.currentValue = binding.GetCurrentValue();

            this.UpdateOption();
        }
        #endregion

        public void SetSelected(bool flag)
        {
            this.canvasGroup.alpha = flag ? 1 : 0.6f;
            if (flag)
            {
                UpdateOption();
            }
        }

        public void UpdateOption()
        {
            choice.text = T._(currentValue);

            // The arrow buttons mirror MoveChoice's clamping: left is usable only above index 0
            // and right only below the last index. A null value list disables both arrows. A
            // current value missing from the list gives index -1, which disables left and leaves
            // right usable.
            int idx = 0;
            if (possibleValues != null)
            {
                idx = Array.IndexOf(possibleValues, currentValue);
            }
            left.interactable = idx > 0;
            if (possibleValues != null)
            {
                right.interactable = idx < possibleValues.Length - 1;
            }
            else
            {
                right.interactable = false;
            }
        }  
    }
}
