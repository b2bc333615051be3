/*
 * Runs the mech assembly preview. It keeps one chosen sub-type for each of the four slots (Body,
 * Head, Hand, Leg) and a preview mech built from the set picked in the type selector, and it keeps
 * the recipe rows, description text and context buttons in line with those choices. Mouse clicks
 * and D-pad or stick input highlight one slot and pass it to the window's detail panel. SetIcon
 * records a sub-type, reshapes the preview and calls UpdateSummaryInfo, which sums each slot's
 * requirements through AddDetailReciept, compares them with the inventory and sets the flag read
 * by CanCraft. CraftDoll removes the items, raises quest and achievement events, hands the preview
 * to the player or to a mech maker, and clears DollMech.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaVio.Achievements;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Entities;
using SydaVio.Entities.Constructions;
using SydaVio.Entities.Player;
using SydaVio.Extensions.Components;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.QuestSystem;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.MechMaker{
	class MechMakerDollControl : UIControl
	{
		public MechMakerWindow window;
		/// <summary>
		/// Maps each slot name to its UI transform. Every transform is named after its key, and
		/// SetIcon parses that name into MechDetailService.DetailType.
		/// </summary>
		Dictionary<string, Transform> AllSlots;
		/// <summary>
		/// Holds the current sub-type for each slot and starts empty. AddDetailReciept and
		/// UpdateDescription both walk these keys to build
		/// "&lt;set&gt;_&lt;subtype&gt;_&lt;slot&gt;" config keys.
		/// </summary>
		Dictionary<string, string> sub_types;
		public MechMakerComponent DollMech;
		public Transform DollPosition;
		/// <summary>
		/// Maps a set name from the type selector to the prefab name passed to CreateEmptyMech. A
		/// set that is missing here makes CreateMech throw KeyNotFoundException.
		/// </summary>
		public Dictionary<string, string> type_toMechName;

		/// <summary>
		/// Holds eight recipe rows: entries 0–3 come from the left info panel and 4–7 from the
		/// right. UpdateSummaryInfo hides any row past the number of distinct required items.
		/// </summary>
		private Image[] IconReciept;
		private Text[] TextReciept;

		/// <summary>
		/// Read by AddDetailReciept with section keys such as "Iron_Base_Head" and the "require"
		/// array field.
		/// </summary>
		IniDataAcessor craft_data;

		public override void Awake ()
		{
			base.Awake ();
			AllSlots = new Dictionary<string, Transform> ();
			AllSlots.Add ("Body", transform.Find ("mech-info/mech/Body"));
			AllSlots.Add ("Head", transform.Find ("mech-info/mech/Head"));
			AllSlots.Add ("Hand", transform.Find ("mech-info/mech/Hand"));
			AllSlots.Add ("Leg", transform.Find ("mech-info/mech/Leg"));
			descriptionText = transform.Find ("mech-info/mech/Text").GetComponent<UnityEngine.UI.Text> ();
            
            
			sub_types = new Dictionary<string, string> ();
			sub_types.Add ("Body", "");
			sub_types.Add ("Head", "");
			sub_types.Add ("Hand", "");
			sub_types.Add ("Leg", "");

			type_toMechName = new Dictionary<string, string> ();
			type_toMechName.Add ("Iron", "IronMech_1");
			type_toMechName.Add ("Wood", "WoodMech_1");
			type_toMechName.Add ("Stone", "StoneMech_1");
			type_toMechName.Add ("Crystal", "CrystalMech");

			craft_data = ConfigDatabase.instance.GetTable("details_craft");
            
			// Each array has one entry per recipe row, four per panel.
			IconReciept = new UnityEngine.UI.Image[4 +4];
			TextReciept = new UnityEngine.UI.Text[4 + 4];
            
			// Both panels are looked up under this control's parent. Each needs at least four
			// children that contain icon/Image and Text.
			var lpanel =  transform.parent.Find ("info-panel/left");
			for (uint i = 0; i< 4; i++) {
				IconReciept[i] = lpanel.GetChild((int)i).FindChild("icon").FindChild("Image").GetComponent<UnityEngine.UI.Image>();
				TextReciept[i] = lpanel.GetChild((int)i).FindChild("Text").GetComponent<UnityEngine.UI.Text>();
			}
            
			var rpanel = transform.parent.Find ("info-panel/right");
			// Subtracting 4 maps array entries 4..7 onto right-panel children 0..3.
			for (uint i = 4; i< 4+4; i++) {
				IconReciept[i] = rpanel.GetChild((int)i-4).FindChild("icon").FindChild("Image").GetComponent<UnityEngine.UI.Image>();
				TextReciept[i] = rpanel.GetChild((int)i-4).FindChild("Text").GetComponent<UnityEngine.UI.Text>();
			}
		}
        
		/// <summary>
		/// Resets every slot to "Base" and highlights only Head. Active has to run before SetIcon
		/// because SetIcon chooses the on or off sprite from the state of the "on" child. This
		/// overload leaves DollMech unchanged, and each call recomputes the summary.
		/// </summary>
		public void SetBase(){
			Active (AllSlots ["Body"], false);
			Active (AllSlots ["Head"], true);
			Active (AllSlots ["Hand"], false);
			Active (AllSlots ["Leg"], false);
			SetIcon (AllSlots["Body"], "Base");
			SetIcon (AllSlots["Head"], "Base");
			SetIcon (AllSlots["Hand"], "Base");
			SetIcon (AllSlots["Leg"], "Base");
		}


		// تولید مک جدید
		internal void CraftDoll(bool player_slot_create)
		{
			// Without a preview there is nothing to hand over, so no items are removed and no
			// events are raised.
			if (DollMech == null)
				return;

			// Requirements are summed across all slots, so the same item is removed only once. For
			// example, Head needing Wood:3 and Body needing Wood:2 gives one RemoveItems("Wood",
			// 5). If anything in this block throws, the exception is caught and crafting
			// continues.
			try {
				Dictionary<string, int> need_reciept = new Dictionary<string, int>();
				InventoryService inv = GameController.instance.serviceManager.GetService<InventoryService>();
				foreach(string detail in sub_types.Keys){
					need_reciept = AddDetailReciept(need_reciept, detail);
				}
				foreach(string type in need_reciept.Keys){
					inv.RemoveItems(type, need_reciept[type]);
				}                
			} catch (Exception){
                
			}            

			GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("MECH_CRAFTED", DollMech.MechType);
			GameController.Service<AchievementService>().ProcessEvent("GOLIATH_BUILDED", DollMech.MechType);
			if (player_slot_create) {
				var player = GameController.instance.playerEntity.GetComponent<PlayerManager>();
				// A negative result from CreateFromDoll means the player did not take the mech, so
				// the preview object is destroyed here.
				if (player.CreateFromDoll(DollMech.gameObject) < 0) {
					GameObject.Destroy (DollMech.gameObject);
				}
			} else {
				var player = GameController.instance.playerEntity.GetComponent<PlayerManager>();
				// The mech goes to the first mech maker registered with the base service. If there
				// is none, it goes to the first object tagged "MechMakerEntity". If neither
				// exists, the preview is neither handed over nor destroyed, and DollMech is still
				// cleared below.
				var mechMakers = GameController.Service<PlayerBaseService>().GetEntitys<MechMakerEntity>();
				if (mechMakers.Length > 0) {
					var mechMaker = mechMakers [0];
					mechMaker.SetToSlot (player.CreateFromDollGarge (DollMech.gameObject));
				} else {
					var objs = GameController.instance.streamController.tagDatabase.GetObjectsByTag ("MechMakerEntity");
					if (objs.Count>0) {
						objs[0].GetComponent<MechMakerEntity>().SetToSlot (player.CreateFromDollGarge (DollMech.gameObject));
					}
				}
			}
			// After this, CreateMech must run again before another craft can do anything.
			DollMech = null;
		}

		/// <summary>
		/// Treats the "on" and "off" children as a pair and makes exactly one of them visible; both
		/// children must exist.
		/// </summary>
		public void Active(Transform tr, bool flag){
			var on = tr.FindChild ("on");
			var off = tr.FindChild ("off");
			on.gameObject.SetActive (flag);
			off.gameObject.SetActive (!flag);
            
		}

		/// <summary>
		/// Sets the slot's icon according to its highlight state, stores the sub-type and applies
		/// it to the preview through the setter that matches the slot, then recomputes the recipe.
		/// Enum.Parse throws if the transform name is not a DetailType member.
		/// </summary>
		public void SetIcon(string detail, string sub_type){
			Transform tr = AllSlots [detail];
			UnityEngine.UI.Image img = tr.FindChild ("Icon").GetComponent<UnityEngine.UI.Image>();
			var type = window.mechMakerTypeSelector.GetSetName ();

			var details = GameController.instance.serviceManager.GetService<MechDetailService>();
			MechDetailService.DetailType dettype = (MechDetailService.DetailType)Enum.Parse (typeof(MechDetailService.DetailType), tr.name);

			if (tr.FindChild ("on").gameObject.activeSelf) {
				img.sprite = details.GetIconOn (type, sub_type, dettype);
			} else {
				img.sprite = details.GetIconOff (type, sub_type, dettype);
			}

			sub_types [detail] = sub_type;
			if (DollMech != null) {
				switch (detail) {
				case "Head":
					DollMech.SetHead (sub_type);
					break;
				case "Hand":
					DollMech.SetHands(sub_type);
					break;
				case "Body":
					DollMech.SetBody (sub_type);
					break;
				case "Leg":
					DollMech.SetLegs (sub_type);
					break;
				}

			}
			UpdateSummaryInfo ();
		}

		/// <summary>
		/// Does the same work as the string overload but uses the transform's name as the key and
		/// never touches DollMech. SetBase relies on this, because CreateMech already calls
		/// SetAll("Base") on a new preview.
		/// </summary>
		public void SetIcon(Transform tr, string sub_type){
			var img = tr.FindChild ("Icon").GetComponent<UnityEngine.UI.Image>();
			var type = window.mechMakerTypeSelector.GetSetName ();

			var details = GameController.instance.serviceManager.GetService<MechDetailService>();
			MechDetailService.DetailType dettype = (MechDetailService.DetailType)Enum.Parse (typeof(MechDetailService.DetailType), tr.name);
			if (tr.FindChild ("on").gameObject.activeSelf)
				img.sprite = details.GetIconOn (type, sub_type, dettype);
			else
				img.sprite = details.GetIconOff (type, sub_type, dettype);

			sub_types [tr.name] = sub_type;
			UpdateSummaryInfo ();
		}

		/// <summary>
		/// Replaces the preview. It destroys the old mech, spawns the prefab mapped from the set
		/// name, attaches it to DollPosition with a zero local position and rotation, and sets
		/// every part to "Base".
		/// </summary>
		public void CreateMech(string type){

			if (!window.cheatCraft) {
				Dictionary<string, int> need_reciept = new Dictionary<string, int> ();
				InventoryService inv = GameController.instance.serviceManager.GetService<InventoryService> ();
				foreach (string detail in sub_types.Keys) {
					need_reciept = AddDetailReciept (need_reciept, detail);
				}
			}

            
			if (DollMech != null) {
				GameObject.Destroy(DollMech.gameObject);
			}
            
			DollMech = GameController.instance.playerEntity.GetComponent<PlayerManager>().CreateEmptyMech(type_toMechName[type], true).GetComponent<MechMakerComponent>();
			DollMech.transform.parent = DollPosition;
			DollMech.transform.localPosition = Vector3.zero;
			DollMech.transform.localRotation = Quaternion.identity;
            
			DollMech.SetAll ("Base");

			// The preview starts hidden. _EnableMechAfterUpdate turns it back on after two frames.
			DollMech.gameObject.SetActive (false);
			StartCoroutine (_EnableMechAfterUpdate ());
		}

		/// <summary>
		/// Each yield of null waits one frame, so the mech becomes visible on the second frame
		/// after CreateMech.
		/// </summary>
		public System.Collections.IEnumerator _EnableMechAfterUpdate () {
			yield return null;
			yield return null;
			DollMech.gameObject.SetActive (true);
		}
        
		/// <summary>
		/// Written only by UpdateSummaryInfo. CanCraft also returns true whenever the window's
		/// cheatCraft flag is set.
		/// </summary>
		bool canCraft = false;
		public bool CanCraft(){
			return canCraft || (mainWindow as MechMakerWindow).cheatCraft;
		}
        
		/// <summary>
		/// Fills one row per distinct required item. For example, if Wood is needed 5 times and the
		/// inventory holds 3, the row reads "3/5" plus the plural item name, the text turns red and
		/// crafting is blocked.
		/// </summary>
		public void UpdateSummaryInfo () {
			if (window == null)
				return;

			var type = window.mechMakerTypeSelector.GetSetName();
			Dictionary<string, int> need_reciept = new Dictionary<string, int> ();
			foreach (string detail in sub_types.Keys) {
				need_reciept = AddDetailReciept (need_reciept, detail);
			}
			// Rows follow the key order of the summed dictionary.
			var k = (from x in need_reciept.Keys select x).ToArray ();
			canCraft = true;
			// The flag starts as true, and any row that falls short sets it to false. With no
			// requirements at all it stays true.
			for (var index = 0; index < IconReciept.Length; index++) {
				if (k.Length <= index) {
					IconReciept [index].gameObject.SetActive (false);
					TextReciept [index].gameObject.SetActive (false);
					continue;
				}
				IconReciept [index].gameObject.SetActive (true);
				TextReciept [index].gameObject.SetActive (true);

                
				var type_drop = k [index];
				int count_needed = need_reciept [type_drop];
					
                
				IconReciept [index].sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite ("data/textures/icons/drop/"+type_drop+".png");
				// The item id is replaced by the "name" field from the items table, which defaults
				// to an empty string. That name is then localized as a plural when more than one
				// is needed.
				var title = type_drop;
				title = ConfigDatabase.instance.GetTable ("items").GetString (type_drop, "name", "");
				title = count_needed > 1 ? T.Many (title) : T._ (title);

				var srv = GameController.instance.serviceManager.GetService<InventoryService>();
				var current_item_cunt = srv.GetItemCount (type_drop);
								
				if (current_item_cunt < count_needed) {
					canCraft = false;
					TextReciept [index].color = Color.red;
				}
				else
					TextReciept [index].color = Color.white;
				TextReciept [index].text = current_item_cunt + "/" + count_needed + " " + title;
			}

			// Called after canCraft is final, because UpdateContextButtons reads it.
			UpdateDescription();
			UpdateContextButtons();
		}

		private UnityEngine.UI.Text descriptionText;
        
		/// <summary>
		/// Builds the description for each slot from the "details" section named
		/// "&lt;set&gt;_&lt;subtype&gt;_&lt;slot&gt;". Localized lines are trimmed, and duplicates
		/// and lines starting with "#" are dropped.
		/// </summary>
		public void UpdateDescription () {
			var type = (window.mechMakerTypeSelector.GetSetName ());
			var spec_keys = new string[sub_types.Count];
			IniSectionAccessor[] spec_sections = new IniSectionAccessor[sub_types.Count];
			int i_f = 0;
			foreach (string detail in sub_types.Keys) {
				spec_keys [i_f] = type + "_" + sub_types [detail] + "_" + detail;
				spec_sections[i_f] = ConfigDatabase.instance.GetSection ("details", spec_keys[i_f]);
				i_f++;
			}
            
			var lines = new List<string> ();
			for (var section_index = 0; section_index < spec_sections.Length; section_index++) {
				var description = T._ (spec_sections [section_index].GetString ("description", ""));
				var ls = description.Split (new []{'\n'}, StringSplitOptions.RemoveEmptyEntries);
				foreach (var l in ls) {
					var trimmed = l.Trim ();
					if (lines.IndexOf (trimmed) < 0 && !trimmed.StartsWith ("#")) {
						lines.Add (trimmed);
					}
				}
			}

			// The LINQ orderby is stable, so lines containing "{{" placeholders move to the top
			// and keep their relative order, followed by plain lines.
			lines = (from x in lines orderby (x.Contains ("{{")?0:1) select x).ToList ();
			var desctext = string.Join ("\n", lines.ToArray());

			// Each placeholder resolves to CharacterEntity.HandleSummaryVariable plus the sum of
			// that key's float across every slot section. It is shown with one decimal when
			// MathfHelper.Frac of the total exceeds 0.1, otherwise as an int.
			desctext = StringHelper.TemplateAdvanced (desctext, s => {
				var summ = CharacterEntity.HandleSummaryVariable(s, type, spec_sections);
				foreach (var section in spec_sections) {
					summ += section.GetFloat (s);
				}					
				return MathfHelper.Frac(summ) > 0.1f ? summ.ToString ("0.0") : ((int)summ).ToString ();
			}, s => true);

			descriptionText.text = desctext;

		}
        
		/// <summary>
		/// Adds this slot's "require" entries of the form "item:count" into the given dictionary,
		/// changes it in place and returns it. For example, "Iron:2" added to an existing Iron:3
		/// gives 5. An entry without exactly one colon is skipped, and an unparsable count adds the
		/// key with 0.
		/// </summary>
		Dictionary<string, int> AddDetailReciept (Dictionary<string, int> need_reciept, string detail){
			if (window == null)
				return need_reciept;
			var type = window.mechMakerTypeSelector.GetSetName ();
			var reciept = craft_data.GetStringArray (type + "_" + sub_types[detail] + "_" + detail, "require");
			for (int i_f = 0; i_f < reciept.Length; i_f++) {
				var r = reciept [i_f].Split (':');
				if (r.Length == 2) {
					var type_drop = r [0];
					var count_needed = 0;
					int.TryParse (r [1], out count_needed);
					if (need_reciept.ContainsKey (type_drop)) {
						need_reciept [type_drop] += count_needed;
					} else {
						need_reciept.Add (type_drop, count_needed);
					}
				}
			}
			return need_reciept;

		}


		/// <summary>
		/// A left click raycasts the UI. A hit whose parent is a slot transform selects that slot,
		/// re-highlights all slots and updates the detail panel. The break only ends the inner
		/// loop, so later hits are still checked.
		/// </summary>
		public void Update () {

			if (Input.GetMouseButtonDown (0)) {
				UnityEngine.EventSystems.PointerEventData p = new UnityEngine.EventSystems.PointerEventData (UnityEngine.EventSystems.EventSystem.current);
				p.position = Input.mousePosition;
				var result = new List<UnityEngine.EventSystems.RaycastResult> ();
				UnityEngine.EventSystems.EventSystem.current.RaycastAll (p, result);
				for (int i_f = 0; i_f < result.Count; i_f++) {
					foreach (var slot in AllSlots.Keys) {
						if (AllSlots [slot] == result [i_f].gameObject.transform.parent) {
							var type = window.mechMakerTypeSelector.GetSetName ();
							foreach (var slot1 in AllSlots.Keys) {
								Active (AllSlots [slot1], (slot1 == slot));
								SetIcon (slot1, sub_types[slot1]);
							}
							window.mechMakerDetailPanel.Select (type, sub_types [slot], slot);
							break;
						}
					}
				}
			}
			// Down input steps forward through Head→Body→Hand→Leg→Head, and up input steps
			// backward. In both cases every slot's icon is refreshed to match the new highlight.
			if (
				GameController.instance.inputService.DPadDawnWasPressed (MechMakerWindow.inputlayer) || 
				(GameController.instance.inputService.LeftStickYWasPressed (MechMakerWindow.inputlayer) && 
				 GameController.instance.inputService.LeftStickValues (MechMakerWindow.inputlayer).y < 0)) {
				var type = window.mechMakerTypeSelector.GetSetName ();
				var slot = GetNextDetail (+1);
				foreach (var slot1 in AllSlots.Keys) {
					Active (AllSlots [slot1], (slot1 == slot));
					SetIcon (slot1, sub_types [slot1]);
				}
				window.mechMakerDetailPanel.Select (type, sub_types [slot], slot);
			}
			if (
				GameController.instance.inputService.DPadUpWasPressed (MechMakerWindow.inputlayer) || 
				(GameController.instance.inputService.LeftStickYWasPressed (MechMakerWindow.inputlayer) && 
				 GameController.instance.inputService.LeftStickValues (MechMakerWindow.inputlayer).y > 0)) {
				var type = window.mechMakerTypeSelector.GetSetName ();
				var slot = GetNextDetail (-1);
				foreach (var slot1 in AllSlots.Keys) {
					Active (AllSlots [slot1], (slot1 == slot));
					SetIcon (slot1, sub_types [slot1]);
				}
				window.mechMakerDetailPanel.Select (type, sub_types [slot], slot);
			}
           

		}

		/// <summary>
		/// Returns "Head" when the panel's current detail is not one of the four slot names.
		/// </summary>
		string GetNextDetail (int d){
			string cur = window.mechMakerDetailPanel.SelectedDetail;
			if (d > 0) {
				if (cur == "Head")
					return "Body";
				if (cur == "Body")
					return "Hand";
				if (cur == "Hand")
					return "Leg";
				if (cur == "Leg")
					return "Head";

			} else {
				if (cur == "Head")
					return "Leg";
				if (cur == "Body")
					return "Head";
				if (cur == "Hand")
					return "Body";
				if (cur == "Leg")
					return "Hand";
			}
			return "Head";
		}


		/// <summary>
		/// When crafting is possible it shows buttons "4" and "2" with Craft and Close handlers.
		/// Otherwise it shows only Close.
		/// </summary>
		public void UpdateContextButtons(){
			if (CanCraft ()) {
				SetupContextButtons (new []{"4", "2"}, new []{"_MENU_MECHCRAFT", "_MENU_CLOSE"}, new HeroWindow.UIContextButtonPanel.ContextButtonDelegate[] {OnCraft, OnClose});
			} else {
				SetupContextButtons (new []{"2"}, new []{"_MENU_CLOSE"}, new HeroWindow.UIContextButtonPanel.ContextButtonDelegate[] {OnClose});
			}
		}

		/// <summary>
		/// Uses SendMessage, so the event is handled by a method named CraftEvent on the main
		/// window's GameObject.
		/// </summary>
		public void OnCraft () {
			mainWindow.SendMessage ("CraftEvent");
		}


		public void OnClose () {
			mainWindow.SendMessage ("CloseEvent");
		}

		public void SetupContextButtons (string[] buttons, string[] labels, HeroWindow.UIContextButtonPanel.ContextButtonDelegate[] callbacks = null) {
			GetControl<HeroWindow.UIContextButtonPanel> ("content-buttons").SetupButtons (buttons, labels, callbacks);
		}
        
		/// <summary>
		/// Hides the preview while the tab is inactive. OnActivateTab shows it again and rebuilds
		/// the buttons, since the inventory may have changed in the meantime.
		/// </summary>
		public void OnDeactivateTab () {
			if (DollMech != null) {
				DollMech.gameObject.SetActive (false);
			}
		}

		public void OnActivateTab () {
			if (DollMech != null) {
				DollMech.gameObject.SetActive (true);
			}
			UpdateContextButtons ();
		}
	}
}
