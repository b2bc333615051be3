/*
 * Runs a tab bar in which each UIRefHelper under this object is a tab button tied to a content
 * object. Clicking a button or pulling a gamepad trigger makes that content the only one shown.
 * Select raises EVENT_TAB_CHANGED, sends OnDeactivateTab to the other contents, restyles every
 * button and toggles each content. It then sends OnActivateTab to the chosen content and records
 * its index in m_SelectedItem. That index stays -1 until the first selection, and MoveSelected
 * treats -1 as a request for the first tab.
 */
namespace SydaVio.UI.UISystem.MechMaker
{
	using UnityEngine;
	using UnityEngine.UI;
	using SydaVio;
	using SydaVio.Core;
	using SydaVio.UI.UISystem.Base;
	using SydaVio.Helpers;
	using SydaVio.Extensions;
    
    class MechMakerTabWindow : UIControl
    {
        public const string EVENT_TAB_CHANGED = "EVENT_MECHMAKER_TAB_CHANGED";

        private UIRefHelper[] helpers;

        public new void Awake()
        {
			base.Awake ();
            Transform containner = this.transform.FindTransformByName("tab-container");                        
            helpers = this.transform.GetComponentsInChildren<UIRefHelper>();
            
            for (var i =0;i<helpers.Length;i++)
            {

                Button btn = helpers[i].gameObject.GetComponent<Button>();
                
                // The reference is copied into a local so each listener keeps its own tab rather
                // than the shared loop variable.
                GameObject reference = helpers[i].reference;
                btn.onClick.AddListener(() => {
                    
                    Select(reference);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                });
                
                Text tex = btn.GetComponentInChildren<Text>();
                // The button's current label text is used as the translation key and is replaced
                // in place.
                tex.text = TranslationsDataBase.GetString(tex.text, true);
            }
        }

        public void Update()
        {
            if (GameController.instance.inputService.IsGamepad()) {
                // The right trigger steps forward and the left steps back, wrapping at both ends.
                if (GameController.instance.inputService.RightTriggerWasPressed(MechMakerWindow.inputlayer)) {
                    MoveSelected(1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
                if (GameController.instance.inputService.LeftTriggerWasPressed(MechMakerWindow.inputlayer)) {
                    MoveSelected(-1);
                    AudioHelper.PostEvent("Play_MenuPressButton");
                }
            }
        }

        
        public void SelectTab(int idx)
        {
            Select(helpers[idx].reference);
		}

		/// <summary>
		/// Applies the current tab again, which re-sends the tab-changed event and the activation
		/// messages.
		/// </summary>
		public void ReselectTab()
		{
			SelectTab (this.m_SelectedItem);
		}

        private int m_SelectedItem = -1;

        private void Select(GameObject gameObject)
        {
            GlobalEvents.Execute(EVENT_TAB_CHANGED);
            for (var i =0;i<helpers.Length;i++)
            {
                if (helpers[i].reference!=gameObject)
                {                    
                    // Deactivation messages go out before any content is switched off below.
                    helpers[i].reference.BroadcastMessage("OnDeactivateTab", SendMessageOptions.DontRequireReceiver);
                }
            }

            for (var i =0;i<helpers.Length;i++)
            {
                // The selected button gets a fully opaque background, white text and an outline.
                // The others get a clear background, dimmed text and no outline.
                helpers[i].GetComponent<Image>().color = new Color(1,1,
                    1,(helpers[i].reference==gameObject?1:0));                                
                helpers[i].GetComponentInChildren<Text>().color = helpers[i].reference==gameObject?Color.white :new Color (0.3764706f,0.4862745f,0.4392157f,0.5f);
                helpers[i].GetComponentInChildren<Outline>().enabled = (helpers[i].reference==gameObject)?true : false;

                UIControl control = helpers[i].reference.GetComponent<UIControl>();
                // Contents with a UIControl are toggled through it, and the rest through
                // GameObject.SetActive.
                if (control == null){
                    helpers[i].reference.SetActive (helpers[i].reference == gameObject);
                }
                else{                    
                    control.SetActive (helpers[i].reference == gameObject);
                }

                if (helpers[i].reference == gameObject){
                    helpers[i].reference.BroadcastMessage("OnActivateTab", SendMessageOptions.DontRequireReceiver);
                    m_SelectedItem = i;
                }

            }
        }

        public void MoveSelected(int delta)
        {
            // With nothing selected yet, the first move selects tab 0 whatever the delta.
            // Otherwise, with 3 tabs, index 2 plus 1 wraps to 0 and index 0 minus 1 wraps to 2.
            if (m_SelectedItem < 0) { m_SelectedItem = 0; }
            else {
                m_SelectedItem += delta;
                if (m_SelectedItem < 0) { m_SelectedItem = helpers.Length -1; }
                if (m_SelectedItem >= helpers.Length) { m_SelectedItem = 0; }
            }

            Select(helpers[m_SelectedItem].reference);
        }

		/// <summary>
		/// Hides only the other tab buttons, not their contents. ShowAllTabs brings the buttons
		/// back.
		/// </summary>
		public void HideOthersTab(int p)
		{
			for (var i = 0; i < helpers.Length; i++) {
				if (i != p) {
					helpers [i].gameObject.SetActive (false);
				}
			}
		}

		public int GetSelectedTab()
		{
			return m_SelectedItem;
		}

		public void ShowAllTabs()
		{
			foreach (UIRefHelper helper in helpers) {
				helper.gameObject.SetActive (true);
			}
		}

	}

}
