/*
 * Assembles a mech from five MechDetail slots (head, hand, leg, body and a shooting weapon) and
 * derives the mech's combined stats and effects from their sub types. Awake takes the mech type
 * from the object's name. Each Set method forwards a sub type to one slot's ChangeDetail, and
 * save/load store and reapply the slots' sub types. Stat queries combine three sources: per-part
 * values from MechDetailService, a bonus from the "details" config for the exact part combination,
 * and a further bonus when all four parts share one sub type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SydaVio;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Character
{
	public class MechMakerComponent : BaseComponent
	{
		private MechDetail HeadDetail;
		private MechDetail HandDetail;
		private MechDetail LegDetail;
		private MechDetail BodyDetail;
		private MechDetail ShootingWeaponDetail;
		
		public string MechType;
		
		public bool DrawGUI = false;

		public override void Awake()
		{
			base.Awake();
			// The first match wins, checked in the order Wood, Iron, Stone, Crystal, so
			// "IronWoodMech" becomes "Wood". A name containing none of them is used whole as the
			// type.
			MechType = GetTypeByName(gameObject.name);
			HeadDetail = new MechDetail("Head", MechType, "Base", gameObject);
			HandDetail = new MechDetail("Hand", MechType, "Base", gameObject);
			LegDetail = new MechDetail("Leg", MechType, "Base", gameObject);
			BodyDetail = new MechDetail("Body", MechType, "Base", gameObject);
			// The shooting weapon starts with a null sub type, so its constructor loads nothing.
			ShootingWeaponDetail = new MechDetail("Weapon", MechType, null, gameObject);

		}
		
		/// <summary>
		/// A debug panel drawn only when DrawGUI is set. It shows one row per body part, listing
		/// every sub type the service knows for this mech type.
		/// </summary>
		public void OnGUI()
		{
			if (DrawGUI)
			{
				MechDetailService mds = GameController.instance.serviceManager.GetService<MechDetailService>();
				List<string> sub_types = new List<string>(mds.GetAllSubTypes(MechType)); 
				DrawGUIDetail(HeadDetail, sub_types);
				DrawGUIDetail(HandDetail, sub_types);
				DrawGUIDetail(BodyDetail, sub_types);
				DrawGUIDetail(LegDetail, sub_types);
			} 
		}
		
		public void DrawGUIDetail(MechDetail detail, List<string> sub_types)
		{
			GUILayout.BeginHorizontal(GUILayout.Width(350));
			GUILayout.Label(detail.name);
			// IndexOf returns -1 when the current sub type is not in the list, so nothing is
			// selected. Any click then differs from it and loads the clicked sub type. Passing
			// Count as the column count lays all options out in one row.
			int indexSelected = sub_types.IndexOf(detail.sub_type);
			int index = GUILayout.SelectionGrid(indexSelected, sub_types.ToArray(), sub_types.Count);
			if (indexSelected!=index)
			{
				detail.ChangeDetail(sub_types[index]);
			}
			GUILayout.EndHorizontal();
		}
		

		
		private string GetTypeByName(string p)
		{
			if (p.Contains("Wood")) return "Wood"; else
			if (p.Contains("Iron")) return "Iron"; else
			if (p.Contains("Stone")) return "Stone"; else
			if (p.Contains("Crystal")) return "Crystal"; else
			return p;

		}
		
		/// <summary>
		/// Each call swaps that part's visuals and, through ChangeDetail, its stat effects.
		/// </summary>
		public void SetAll(string type)
		{
			SetBody(type);
			SetHands(type);
			SetHead(type);
			SetLegs(type);
		}
		public void SetLegs(string type)
		{
			if (LegDetail!=null) LegDetail.ChangeDetail(type);
			ChangeMechParam();
		}
		public void SetHands(string type)
		{
			if (HandDetail!=null) HandDetail.ChangeDetail(type);
			ChangeMechParam();
		}
		public void SetHead(string type)
		{
			if (HeadDetail!=null) HeadDetail.ChangeDetail(type);
			ChangeMechParam();

		}
		public void SetBody(string type)
		{
			
			if (BodyDetail!=null)	BodyDetail.ChangeDetail(type);
			ChangeMechParam();
		}
		
		/// <summary>
		/// Routed to the hand slot, whose SetWeapon toggles between right-hand parts and the
		/// weapon.
		/// </summary>
		public void SetMeleeWeapon(string type)
		{
			if (HandDetail!=null)
			{
				HandDetail.SetWeapon(type);
			}
		}
		
		private void ChangeMechParam()
		{
		}

	
		/// <summary>
		/// Joins the head, body, hand and leg sub types in that order and lowercases the result;
		/// for example Base, Base, Iron, Base gives "base_base_iron_base". This string names the
		/// "details" config section for that exact combination.
		/// </summary>
		public string GetSetHash()
		{
			return string.Format("{0}_{1}_{2}_{3}", HeadDetail.sub_type, BodyDetail.sub_type, HandDetail.sub_type, LegDetail.sub_type).ToLower();
		}
	
		/// <summary>
		/// True when all four body parts share one sub type; the shooting weapon is not considered.
		/// </summary>
		public bool IsSet()
		{
			return HeadDetail.sub_type == BodyDetail.sub_type && HeadDetail.sub_type == HandDetail.sub_type && HeadDetail.sub_type == LegDetail.sub_type;
		}

		public string[] GetSetEffects(){
			List<string> set_effects = new List<string>();
			
			// The combination section is always read. For a full set, the section named after the
			// shared sub type adds its effects too, for example "iron" for an all-Iron mech.
			set_effects.AddRange(ConfigDatabase.instance.GetSection("details", GetSetHash()).GetStringArray("effect"));
			
			if (IsSet())
			{
			    set_effects.AddRange(ConfigDatabase.instance.GetSection("details", HeadDetail.sub_type.ToLower()).GetStringArray("effect"));
			}
			
			return set_effects.ToArray();
		}
		/// <summary>
		/// An empty name destroys the current gun. Otherwise previous guns are only deactivated
		/// (noDestroy) and found again by name in shootWeapon mode. No stat effects are swapped,
		/// and the name is stored in the detail's sub_type.
		/// </summary>
		public void SetShootWeapon(string type)
		{
			if (string.IsNullOrEmpty(type))
			{
				ShootingWeaponDetail.Clear();
			}
			else
			{
				ShootingWeaponDetail.ChangeDetail(type, true, false, true, true);
			}
		}

		public MechDetail GetLegsDetail()
		{
			return LegDetail;
		}
		public MechDetail GetHandsDetail()
		{
			return HandDetail;
		}
		public MechDetail GetHeadDetail()
		{
			return HeadDetail;
		}
		public MechDetail GetBodyDetail()
		{
			return BodyDetail;
		}
		
		public string GetLegs()
		{
			return string.IsNullOrEmpty(LegDetail.sub_type)? "" : LegDetail.sub_type;
		}
		public string GetHead()
		{
			return string.IsNullOrEmpty(HeadDetail.sub_type) ? "" : HeadDetail.sub_type;
		}
		public string GetBody()
		{
			return string.IsNullOrEmpty(BodyDetail.sub_type) ? "" : BodyDetail.sub_type;
		}
		public string GetHands()
		{
			return string.IsNullOrEmpty(HandDetail.sub_type) ? "" : HandDetail.sub_type;
		}
		
		public string GetShootingWeapon()
		{
			return string.IsNullOrEmpty(ShootingWeaponDetail.sub_type) ? "" : ShootingWeaponDetail.sub_type;
		}
		
		public string GetWeapon()
		{
			return string.IsNullOrEmpty(HandDetail.sub_type_weapon)?"":HandDetail.sub_type_weapon;
		}

		public override void OnSave(SpaceStorage storage)
		{
			
			storage.SetString("HeadDetail", HeadDetail.sub_type);
			storage.SetString("BodyDetail", BodyDetail.sub_type);
			storage.SetString("HandDetail", HandDetail.sub_type);
			storage.SetString("LegDetail", LegDetail.sub_type);
			storage.SetString("WeaponDetail", ShootingWeaponDetail.sub_type);
		}
		
		/// <summary>
		/// Reapplies each slot's current sub type, rebuilding its parts. ChangeDetail returns
		/// immediately for the shooting weapon while its sub type is null.
		/// </summary>
		public void OnCreateSlot()
		{
			HeadDetail.ChangeDetail(HeadDetail.sub_type);
			BodyDetail.ChangeDetail(BodyDetail.sub_type);
			HandDetail.ChangeDetail(HandDetail.sub_type);
			LegDetail.ChangeDetail(LegDetail.sub_type);
			ShootingWeaponDetail.ChangeDetail(ShootingWeaponDetail.sub_type);
			ChangeMechParam();
		}

		public override void OnLoad(SpaceStorage storage)
		{

			if (storage!=null)
			{
			    // Each ChangeDetail clears the slot's current parts before loading the saved sub
			    // type. A missing key passes "".
			    HeadDetail.ChangeDetail(storage.GetString("HeadDetail", ""));
				
				BodyDetail.ChangeDetail(storage.GetString("BodyDetail", ""));
				
				HandDetail.ChangeDetail(storage.GetString("HandDetail", ""));

				LegDetail.ChangeDetail(storage.GetString("LegDetail", ""));

				ChangeMechParam();
			}

		}

		internal void DestroyToInventory()
		{
			DeatilToInventoy(HeadDetail);
			DeatilToInventoy(BodyDetail);
			DeatilToInventoy(HandDetail);
			DeatilToInventoy(LegDetail);
			
		}
		
		/// <summary>
		/// Refunds one part's crafting cost. The "details_craft" key is built from type, sub type
		/// and part name, for example "Iron_Base_Head", and its require entries have the form
		/// item:count. For example, "scrap:3" adds three scrap. A count that fails to parse gives
		/// 1, and entries without exactly one colon are skipped.
		/// </summary>
		public void DeatilToInventoy(MechDetail detail)
		{
			IniDataAcessor craft_details = ConfigDatabase.instance.GetTable("details_craft");

			string[] require = craft_details.GetStringArray(MechType+"_"+detail.sub_type+"_"+detail.name, "require");
			
			for (int r =0;r< require.Length;r++)
			{
				string[] i = require[r].Split(':');
				if (i.Length==2)
				{
					string item = i[0];
					int count = 0;
					
					if (!Int32.TryParse(i[1], out count))	count = 1;
					
					GameController.instance.serviceManager.GetService<InventoryService>().AddItem(item, count);
				}
			}
		}

		internal float GetFullSpeedModifer()
		{
			return GetConfigSumFloatValue("speed_scale");
		}
		
		internal float GetFullHealth()
		{
		    return GetConfigSumFloatValue("hp");
		}

		/// <summary>
		/// Collects values in a fixed order: per-part entries from the service, then the full-set
		/// section (only when IsSet), then the combination section. The result is empty when the
		/// game controller or its service manager is absent.
		/// </summary>
		public string[] GetStringArray(string key){
			
			List<string> result = new List<string>();
			
			if (GameController.instance!=null && GameController.instance.serviceManager!=null)
			{
				MechDetailService mds = GameController.instance.serviceManager.GetService<MechDetailService>();
				
				if (mds!=null)
				{
					result.AddRange(mds.GetConfigStringArray(MechType, HeadDetail.sub_type, BodyDetail.sub_type, HandDetail.sub_type, LegDetail.sub_type, key ));
				}
				
				if (IsSet())
				{
				    result.AddRange(ConfigDatabase.instance.GetSection("details", HeadDetail.sub_type.ToLower()).GetStringArray(key));
				}
				result.AddRange(ConfigDatabase.instance.GetSection("details", GetSetHash()).GetStringArray(key));
				
			}
			
			return result.ToArray();
		}
		
		/// <summary>
		/// Adds the service's value for the four parts, the full-set section when IsSet, and the
		/// combination section. For example, parts giving 80 hp plus a set bonus of 20 and no
		/// combination entry give 100. Without a game controller or service manager it returns a
		/// fixed 100.
		/// </summary>
		public float GetConfigSumFloatValue(string val, bool track = false)
		{
			if (GameController.instance!=null && GameController.instance.serviceManager!=null)
			{
				var mds = GameController.instance.serviceManager.GetService<MechDetailService>();
			
				float result = 0;
				
				if (mds!=null)
				{
				    result = mds.GetConfigSumFloatValue(MechType, HeadDetail.sub_type, BodyDetail.sub_type, HandDetail.sub_type, LegDetail.sub_type, val, 0f, true );
				}
				
				if (IsSet())
				{
				    result += ConfigDatabase.instance.GetSection("details", HeadDetail.sub_type.ToLower()).GetFloat(val, 0 );
				}
				result += ConfigDatabase.instance.GetSection("details", GetSetHash()).GetFloat(val, 0 );
			
				return result; 
			}
			else
			{
				return 100f;
			}
		}

		/// <summary>
		/// The type argument picks which slot's current sub type selects the config section. Any
		/// value other than Hand, Head, Leg or Body returns defaultValue without a lookup.
		/// </summary>
		public string GetConfigDetailStringValue(string key, string type, string defaultValue = "")
		{
			switch (type)
			{
				case "Hand":
					var detail = GameController.Service<MechDetailService>().GetConfig(MechType, GetHandsDetail().sub_type, type);
					return detail.GetString(key, defaultValue);
				case "Head":
					var detail2 = GameController.Service<MechDetailService>().GetConfig(MechType, GetHeadDetail().sub_type, type);
					return detail2.GetString(key, defaultValue);
				case "Leg":
					var detail3 = GameController.Service<MechDetailService>().GetConfig(MechType, GetLegsDetail().sub_type, type);
					return detail3.GetString(key, defaultValue);
				case "Body":
					var detail4 = GameController.Service<MechDetailService>().GetConfig(MechType, GetBodyDetail().sub_type, type);
					return detail4.GetString(key, defaultValue);
			}

			return defaultValue;
		}
		
		/// <summary>
		/// Uses the same dispatch as above, but an unknown part name returns null, so callers must
		/// check for it.
		/// </summary>
		public string[] GetConfigDetailStringArray(string key, string type)
		{
			switch (type)
			{
				case "Hand":
					var detail = GameController.Service<MechDetailService>().GetConfig(MechType, GetHandsDetail().sub_type, type);
					return detail.GetStringArray(key);
				case "Head":
					var detail2 = GameController.Service<MechDetailService>().GetConfig(MechType, GetHeadDetail().sub_type, type);
					return detail2.GetStringArray(key);
				case "Leg":
					var detail3 = GameController.Service<MechDetailService>().GetConfig(MechType, GetLegsDetail().sub_type, type);
					return detail3.GetStringArray(key);
				case "Body":
					var detail4 = GameController.Service<MechDetailService>().GetConfig(MechType, GetBodyDetail().sub_type, type);
					return detail4.GetStringArray(key);
			}

			return null;
		}
		
		/// <summary>
		/// Uses the same dispatch; an unknown part name returns defaultValue.
		/// </summary>
		public float GetConfigDetailFloatValue(string key, string type, float defaultValue = 0.0f)
		{
			switch (type)
			{
				case "Hand":
					var detail = GameController.Service<MechDetailService>().GetConfig(MechType, GetHandsDetail().sub_type, type);
					return detail.GetFloat(key, defaultValue);
				case "Head":
					var detail2 = GameController.Service<MechDetailService>().GetConfig(MechType, GetHeadDetail().sub_type, type);
					return detail2.GetFloat(key, defaultValue);
				case "Leg":
					var detail3 = GameController.Service<MechDetailService>().GetConfig(MechType, GetLegsDetail().sub_type, type);
					return detail3.GetFloat(key, defaultValue);
				case "Body":
					var detail4 = GameController.Service<MechDetailService>().GetConfig(MechType, GetBodyDetail().sub_type, type);
					return detail4.GetFloat(key, defaultValue);
			}
			return defaultValue;
		}

	}
}
