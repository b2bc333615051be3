/*
 * Drives a tab strip of UIRefHelper buttons. Mouse clicks and gamepad triggers both end in Select,
 * which broadcasts EVENT_TAB_CHANGED with the tab id and restyles the visible tabs. Callers can
 * hide all tabs, reveal chosen ones by index and then call CheckRBLBVisibility so the bumper hints
 * match. m_SelectedItem holds the highlighted tab's index and is -1 until the first selection.
 */
using Assets;
using SydaVio.Core;
using SydaVio.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SydaVio.UI.UISystem.Base;


namespace SydaVio.UI.UISystem.HeroWindow
{
	class UICampTabWindow : UIControl
	{
		public const string EVENT_TAB_CHANGED = "EVENT_CAMP_TAB_CHANGED";

		private int m_SelectedItem = -1;
		private UIRefHelper[] helpers;

		public void Awake()
		{
			base.Awake();
			Transform transform = this.transform.FindTransformByName("tab-container");
			helpers = GetComponentsInChildren<UIRefHelper>();
			for (int i = 0; i < helpers.Length; i++)
			{
				Button b = helpers[i].gameObject.GetComponent<Button>();
				string owner = helpers[i].id;
				// owner is declared inside the loop body, so each listener captures its own tab id
				// rather than the last one.
				b.onClick.AddListener(delegate
				{
					Select(owner);
				    AudioHelper.PostEvent("Play_MenuPressButton");
				});
			}
			// Starts on the first helper, which requires at least one UIRefHelper child.
			Select(helpers[0].id);
		}

		public void DeactivateAllTabs()
		{
			foreach (UIRefHelper t in helpers) {
				t.gameObject.SetActive(false);
			}
		}

		public void CheckRBLBVisibility()
		{
			int i = 0;
			foreach (UIRefHelper t in helpers) {
				if (t.gameObject.activeSelf)
					{
						i++;
					}
				}
            // With fewer than two visible tabs there is nothing to cycle to, so the LB/RB hints
            // are disabled.
            if (i < 2)
            {
                (mainWindow.GetControlByName("header/LB/Text") as UIGamepadHelper).Disable();
                (mainWindow.GetControlByName("header/RB/Text") as UIGamepadHelper).Disable();
            }
            else
            {
                (mainWindow.GetControlByName("header/LB/Text") as UIGamepadHelper).Enable();
                (mainWindow.GetControlByName("header/RB/Text") as UIGamepadHelper).Enable();
            }
		}

		public void SetActiveTab(int tabIdx)
		{
			helpers[tabIdx].gameObject.SetActive(true);
		}
	    public void Update()
	    {
	        if (GameController.instance.inputService.IsGamepad())
	        {
	            // The right trigger steps forward and the left trigger steps back, both read on
	            // the "UICampWindow" input frame.
	            if (GameController.instance.inputService.RightTriggerWasPressed("UICampWindow"))
	            {
	                MoveSelected(1);
	                AudioHelper.PostEvent("Play_MenuPressButton");
	            }

	            if (GameController.instance.inputService.LeftTriggerWasPressed("UICampWindow"))
	            {
	                MoveSelected(-1);
	                AudioHelper.PostEvent("Play_MenuPressButton");
	            }
	        }
	    }

		public void SelectTab(int idx)
		{
			Select(helpers[idx].id);
		}

		public void ReselectTab()
		{
			SelectTab(m_SelectedItem);
		}

		private void Select(string owner)
		{
			GlobalEvents.Execute(EVENT_TAB_CHANGED, new object[]
			{
				owner
			});
			for (int i = 0; i < helpers.Length; i++)
			{
			    // Hidden tabs are skipped. An id that matches only an inactive tab still fires the
			    // event but highlights nothing and leaves m_SelectedItem unchanged.
			    if (helpers[i].gameObject.activeSelf)
			    {
			        // The selected tab gets an opaque background, white text and an outline. The
			        // others get a transparent background and half-transparent text.
			        helpers[i].GetComponent<Image>().color = new Color(1f, 1f, 1f, ((helpers[i].id == owner) ? 1 : 0));
			        helpers[i].GetComponentInChildren<Text>().color = ((helpers[i].id == owner) ? Color.white : new Color(1f, 1f, 1f, 0.5f));
			        helpers[i].GetComponentInChildren<Outline>().enabled = (helpers[i].id == owner);
			        if (helpers[i].id == owner)
			        {
			            this.m_SelectedItem = i;
			        }
			    }
			}
		}

		public void MoveSelected(int delta)
		{
		    // With no selection yet, any move lands on the first tab.
		    if (this.m_SelectedItem < 0)
		    {
		        this.m_SelectedItem = 0;
		    }
		    else
		    {
                this.m_SelectedItem += delta;
		        // Keeps stepping in the same direction past hidden tabs. With tabs 0 to 3, tab 2
		        // hidden and tab 1 selected, +1 lands on 3.
		        while (m_SelectedItem >= 0 && m_SelectedItem < helpers.Length && helpers[m_SelectedItem].gameObject.activeSelf == false)
                {
		            this.m_SelectedItem = this.m_SelectedItem + delta;
		        }

                // Stepping off the front wraps to the last visible tab. Stepping off the end wraps
                // to the first visible one.
                if (this.m_SelectedItem < 0)
                {
                    for (int i = (this.helpers.Length - 1); i >= 0; i--)
                    {
                        if (helpers[i].gameObject.activeSelf)
                        {
                            this.m_SelectedItem = i;
                            break;
                        }
                    }
                }

                if (this.m_SelectedItem >= this.helpers.Length)
                {
		            for (int i = 0; i < this.helpers.Length; i++)
		            {
		                if (helpers[i].gameObject.activeSelf)
		                {
                            this.m_SelectedItem = i;
                            break;
                        }
		            }
		        }
		    }


			Select(this.helpers[this.m_SelectedItem].id);
		}
	}
}
