/*
 * Shows the mech part choices for one body slot at a time, lets the player pick a sub-type by
 * mouse click or by gamepad left and right, and fills in a description and crafting cost for the
 * pick. Awake maps the four slot names to their child list transforms and finds the cost rows.
 * Select rebuilds a whole list for a given set, sub-type and slot, while SelectSub changes the
 * pick within whichever list is active. Child i of a list stands for sub-type i of the set named
 * by the window's type selector, and a child can be chosen only while its Image alpha is above
 * zero. Both selection paths end in SetRecieptInfo, and SelectedSubType and SelectedDetail carry
 * the current pick into gamepad stepping.
 */
namespace SydaVio.UI.UISystem.MechMaker
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using SydaVio.UI.UISystem.Base;
	using System.Collections.Generic;
	using SydaVio.Services;
	using SydaVio.Core;
	using SydaVio;
	using SydaVio.Helpers;
	using System;
    
    using SydaVio.Extensions.Components.Inventory;
	
    class MechMakerDetailPanel : UIControl {

		public MechMakerWindow window;
		/// <summary>
		/// Keyed by slot name (Head, Body, Hand, Leg). Select and SelectSub also parse the key as a
		/// MechDetailService.DetailType, so each key must match an enum name.
		/// </summary>
		Dictionary<string, Transform> DetailsLists;

		/// <summary>
		/// Three cost rows found under info_cost, so a part that needs more than three materials
		/// shows only the first three.
		/// </summary>
		Image[] IconReciept;
		Text[] TextReciept;

		/// <summary>
		/// The current pick. GetIndexByNextSub starts from it when the gamepad steps left or right.
		/// </summary>
		public string SelectedSubType = "Base";
		public string SelectedDetail = "Head";

		IniDataAcessor craft_data;

		Text detail_info_text;

		public override void Awake()
		{
			base.Awake ();

			DetailsLists = new Dictionary<string, Transform>();

			DetailsLists.Add ("Head", transform.FindChild("detailListHead"));
			DetailsLists.Add ("Body", transform.FindChild("detailListBody"));
			DetailsLists.Add ("Hand", transform.FindChild("detailListHand"));
			DetailsLists.Add ("Leg",  transform.FindChild("detailListLeg"));

			// Hide every list and then show only Head. SelectSub takes its slot from the first
			// active list, so it starts on Head.
			DeselectAll ();

			DetailsLists["Head"].gameObject.SetActive (true);

			IconReciept = new Image[3];
			TextReciept = new Text[3];
			Transform tr = transform.FindChild ("info_cost");
			for (int i = 0; i < IconReciept.Length; i++) {
				// Each child of info_cost must hold icon/Image and Text, or these lookups fail.
				IconReciept [i] = tr.GetChild (i).FindChild ("icon").FindChild ("Image").GetComponent<Image>();
				TextReciept [i] =  tr.GetChild (i).FindChild ("Text").GetComponent<Text>();				
			}

			this.craft_data = ConfigDatabase.instance.GetTable ("details_craft");

			detail_info_text = transform.Find("info_panel/Text").GetComponent<Text>();
		}

		public void Update()
		{
			// Raycasts through the UI at the click point and looks for a hit that is itself a list
			// child. Only children with alpha above zero react, so entries left cleared ignore
			// clicks.
			if (Input.GetMouseButtonDown (0)) {
				PointerEventData pointerData = new PointerEventData (EventSystem.current);
				pointerData.position = Input.mousePosition;
				List<RaycastResult> raycastResults = new List<RaycastResult> ();
				EventSystem.current.RaycastAll (pointerData, raycastResults);
				for (int i = 0; i < raycastResults.Count; i++) {				
					foreach (string key in DetailsLists.Keys) {
						for (int j = 0; j < DetailsLists [key].childCount; j++) {
							if (DetailsLists [key].GetChild (j) == raycastResults [i].gameObject.transform) {
								Image b = DetailsLists [key].GetChild (j).GetComponent<Image> ();
								if (b.color.a > 0f) {
									string type = window.mechMakerTypeSelector.GetSetName ();				
									SelectSub (j);									

									MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService> ();
									string[] sub_types = det.GetAllSubTypes (type);

									// The doll icon uses the same index j into the sub-type list,
									// so list children must be in the service's sub-type order.
									window.mechMakerDollControl.SetIcon (key, sub_types[j]);
								}
								break;
							}
						}
					}
				}
			}

			// Left and right move the pick inside the slot stored in SelectedDetail. The stick
			// counts only on the frame it is pushed, and its sign gives the direction.
			if (GameController.instance.inputService.IsGamepad()) {
				if (GameController.instance.inputService.DPadLeftWasPressed (MechMakerWindow.inputlayer) ||
				   (GameController.instance.inputService.LeftStickXWasPressed (MechMakerWindow.inputlayer) &&
				   GameController.instance.inputService.LeftStickValues (MechMakerWindow.inputlayer).x < 0.0f)) {
					string key = SelectedDetail;

						int elementIndex = GetIndexByNextSub(-1);
						// GetIndexByNextSub can return a hidden entry when no visible one exists,
						// so the alpha is checked again here.
						Image b = DetailsLists [key].GetChild (elementIndex).GetComponent<Image> ();													
						if (b.color.a > 0f) {
							string type = window.mechMakerTypeSelector.GetSetName ();				
							SelectSub (elementIndex);									

							MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService> ();
							string[] sub_types = det.GetAllSubTypes (type);

							window.mechMakerDollControl.SetIcon (key,sub_types[elementIndex]);
						}
				}

				if (GameController.instance.inputService.DPadRightWasPressed (MechMakerWindow.inputlayer) ||
				   (GameController.instance.inputService.LeftStickXWasPressed (MechMakerWindow.inputlayer) &&
				   GameController.instance.inputService.LeftStickValues (MechMakerWindow.inputlayer).x > 0.0f)) {
					string key = SelectedDetail;

					int elementIndex = GetIndexByNextSub(1);
					Image b = DetailsLists [key].GetChild (elementIndex).GetComponent<Image> ();													
					if (b.color.a > 0f) {
						string type = window.mechMakerTypeSelector.GetSetName ();				
						SelectSub (elementIndex);									

						MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService> ();
						string[] sub_types = det.GetAllSubTypes (type);

						window.mechMakerDollControl.SetIcon (key,sub_types[elementIndex]);
					}
				}
			 }
		}

		/// <summary>
		/// Finds the index of the current sub-type (0 if it is not found), steps by d with
		/// wrap-around, then keeps stepping the same way past hidden entries. For example, with
		/// four children, index 3 and d = 1, the step wraps to 0. If child 0 has alpha 0 the loop
		/// tries 1 and returns 1 when that entry is visible.
		/// </summary>
		private int GetIndexByNextSub(int d)
		{
			int currentIdx = 0;
			string type = window.mechMakerTypeSelector.GetSetName ();
			MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService> ();
			string[] sub_types = det.GetAllSubTypes (type);
			for (int i = 0; i < sub_types.Length; i++) 
			{
				if (this.SelectedSubType == sub_types[i]) {
					currentIdx = i;
					break;
				}
			}
			currentIdx+=d;
			if (currentIdx < 0) {
				currentIdx = DetailsLists [SelectedDetail].childCount-1;
			}
			if (currentIdx >= DetailsLists [SelectedDetail].childCount) currentIdx = 0;
			int steps = 0;
			// The steps counter limits the scan to one full lap, so a list with no visible entries
			// still ends the loop.
			while (currentIdx >= 0 && currentIdx < DetailsLists [SelectedDetail].childCount && steps++ < DetailsLists [SelectedDetail].childCount) {
				Image b = DetailsLists [SelectedDetail].GetChild (currentIdx).GetComponent<Image> ();
				if (b.color.a > 0f) {
					break;
				}
				currentIdx+=d;
				if (currentIdx < 0) currentIdx = DetailsLists [SelectedDetail].childCount-1;
				if (currentIdx >= DetailsLists [SelectedDetail].childCount) currentIdx = 0;
			}

			return currentIdx;
		}

		void DeselectAll() {
			foreach (string key in DetailsLists.Keys) {				
				DetailsLists[key].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Moves the pick within the active list to position sub_type of the current set's
		/// sub-types. Each unlocked entry gets full alpha, an on or off icon and a hidden icon
		/// child. Locked entries are left as they are unless window.cheatAchive is set.
		/// </summary>
		public void SelectSub(int sub_type) {
			MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService>();

			string detail = "";

			// The slot comes from the first active list; Awake and Select leave exactly one list
			// active.
			foreach (string key in DetailsLists.Keys) {				
				if (DetailsLists[key].gameObject.activeSelf) {
					detail = key;
					break;
				}
			}
			string type = window.mechMakerTypeSelector.GetSetName ();
			
			string[] sub_types = det.GetAllSubTypes (type);

			SelectedSubType = sub_types[sub_type];
			SelectedDetail = detail;

			for (int k = 0; k < sub_types.Length; k++) {

				if (GameController.Service<CharacterTaskService> ().IsLockedPart (type, sub_types [k], detail) && !window.cheatAchive) {
					continue;
				}	

				Image b = DetailsLists [detail].GetChild (k).GetComponent<Image> ();
				b.color = new Color (1, 1, 1, 1);
				var enumval = (MechDetailService.DetailType)System.Enum.Parse (typeof(MechDetailService.DetailType), detail);

				if (k == sub_type)
					b.sprite = det.GetIconOn (type, sub_types [k], enumval);
				else
					b.sprite = det.GetIconOff (type, sub_types [k], enumval);
				b.transform.FindChild ("icon").gameObject.SetActive (false);				
			}

			this.SetRecieptInfo (type, sub_types [sub_type], detail);
			// The select effect plays only when a doll mech exists.
			if (window.mechMakerDollControl!=null && window.mechMakerDollControl.DollMech!=null) FXManager.current.PlayFX("FX_MechMakerSelect",window.mechMakerDollControl.DollMech.transform.position,Quaternion.identity,-1f);
		}

		/// <summary>
		/// Unlike SelectSub, takes the slot as an argument and shows only that list. It first
		/// clears every entry through AllChildDeselect and then reveals the unlocked ones. The pick
		/// is matched by sub-type name rather than by index, and no effect is played.
		/// </summary>
		public void Select(string type, string sub_type, string details)
		{			
			this.SelectedSubType = sub_type;
			this.SelectedDetail = details;
			MechDetailService det = GameController.instance.serviceManager.GetService<MechDetailService>();
			foreach (string key in DetailsLists.Keys) {
				DetailsLists[key].gameObject.SetActive(key==details);
			}

			AllChildDeselect (this.DetailsLists [details]);

			string[] sub_types = det.GetAllSubTypes(type);
			for (int i = 0; i < sub_types.Length; i++) 
			{
				if (GameController.Service<CharacterTaskService> ().IsLockedPart (type, sub_types [i], details) && !window.cheatAchive) {
					continue;
				}	

				Image b = DetailsLists [details].GetChild (i).GetComponent<Image> ();
				b.color = new Color (1, 1, 1, 1);
				var enumval = (MechDetailService.DetailType)System.Enum.Parse (typeof(MechDetailService.DetailType), details);
				if (sub_types [i] == sub_type)
					b.sprite = det.GetIconOn (type, sub_types [i], enumval);
				else
					b.sprite = det.GetIconOff (type, sub_types [i], enumval);
				b.transform.FindChild ("icon").gameObject.SetActive (false);				
			}

			this.SetRecieptInfo (type, sub_type, details);
		}		

		public void SetRecieptInfo(string type, string sub_type, string detail) {

			// Both tables are keyed as type_subtype_detail. For example, set X, sub-type Base and
			// slot Head give X_Base_Head.
			IniSectionAccessor section_info = ConfigDatabase.instance.GetSection ("details", type+"_"+sub_type+"_"+detail);


			string description = craft_data.GetString( type+"_"+sub_type+"_"+detail, "description", "");
			// A leading # left after translation is dropped.
			description = T._(description);
			if (description.StartsWith ("#"))
				description = description.Substring (1);
			// Each placeholder is filled first from CharacterEntity.HandleDetailVariable. When
			// that gives null or empty, the key of the same name in the details section is used
			// instead. The last delegate returns true for every name.
			detail_info_text.text = StringHelper.TemplateAdvanced (description, 
				new Func<string,string>((s)=>{
					string output = SydaVio.Entities.Player.CharacterEntity.HandleDetailVariable(type, sub_type, detail, s);
					return string.IsNullOrEmpty(output)? section_info.GetString( s, ""): output;
				}),new Func<string,bool>((s)=>{return true;}));
			
			// Each require entry is read as name:count. An entry that does not split into exactly
			// two pieces leaves its row shown with its previous contents.
			string[] required = craft_data.GetStringArray (type+"_"+sub_type+"_"+detail, "require");

			for (int i = 0; i < IconReciept.Length; i++) {
				if (required.Length <= i)
				{
					IconReciept [i].gameObject.SetActive (false);
					TextReciept [i].gameObject.SetActive (false);
				}
				else
				{
					IconReciept [i].gameObject.SetActive (true);
					TextReciept [i].gameObject.SetActive (true);

					string[] pieces = required [i].Split (':');
					if (pieces.Length == 2) {
						string cleanName = pieces [0];
						int min_dn = 0;
						// A count that is not a number leaves min_dn at 0.
						int.TryParse (pieces [1], out min_dn);

						IconReciept [i].sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite ("data/textures/icons/drop/" + cleanName + ".png");

						string io_name = ConfigDatabase.instance.GetTable ("items").GetString (cleanName, "name", "");
						// The plural form is used for counts above one.
						io_name = min_dn > 1 ? T.Many (io_name) : T._ (io_name);

						int materialInInventory = SydaVio.Core.GameController.instance.serviceManager.GetService<SydaVio.Extensions.Components.Inventory.InventoryService> ().GetItemCount (cleanName);

						// Red when the inventory is short. For example, holding 2 against name:5
						// shows 2/5 in red, while holding 5 or more shows white.
						if (materialInInventory < min_dn) {
							TextReciept [i].color = Color.red;
						} else {
							TextReciept [i].color = Color.white;
						}
						TextReciept [i].text = string.Concat (materialInInventory, "/", min_dn, " ", io_name);
					}
				}
			}
		}

		/// <summary>
		/// Sets every child to zero alpha, which blocks both the click and gamepad paths, and shows
		/// its icon child. This reverses what Select does to unlocked entries.
		/// </summary>
		public void AllChildDeselect(Transform tr)
		{
			for (int i = 0; i < tr.childCount; i++) {
				Image b = tr.GetChild (i).GetComponent<Image> ();
				b.color = new Color (1, 1, 1, 0);
				b.transform.FindChild ("icon").gameObject.SetActive (true);				
			}
		}
    }
}
