/*
 * Shows the part icons of one mech for the destruct screen. It also shows the one background image
 * whose name matches the mech's type. SetMech picks the background first, then reads the head,
 * body, hand and leg values from the entity's MechMakerComponent. MechDetailService turns each of
 * those values into an icon. Awake must find every named child before SetMech can run.
 */
namespace SydaVio.UI.UISystem.MechMaker.Destruct
{
	using SydaVio.Components.Character;
	using SydaVio.Core;
	using SydaVio.Entities.Player;
	using SydaVio.Extensions;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.Base;
	using UnityEngine;
	using UnityEngine.UI;

	public class UIDestructMechInfo : UIControl
	{
		private Image				 headIcon;
		private Image			   bodyIcon;
		private Image			   handIcon;
		private Image			    legIcon;

		private Image	   crystalBackground;
		private Image	      ironBackground;
		private Image			 stoneBackground;
		private Image			  woodBackground;

		public override void Awake()
		{
			base.Awake();
			
			// GetComponentInChildren also checks the Icon object itself, so the Image can sit on
			// it or on any of its children.
			this.headIcon = base.transform.FindChild("Head/Icon").GetComponentInChildren<Image>();
			this.bodyIcon = base.transform.FindChild("Body/Icon").GetComponentInChildren<Image>();
			this.handIcon = base.transform.FindChild("Hand/Icon").GetComponentInChildren<Image>();
			this.legIcon  = base.transform.FindChild("Leg/Icon").GetComponentInChildren<Image>();

			this.crystalBackground = base.transform.FindChild("MechIcon/Crystal").GetComponent<Image>();
			this.stoneBackground   = base.transform.FindChild("MechIcon/Stone").GetComponent<Image>();
			this.ironBackground    = base.transform.FindChild("MechIcon/Iron").GetComponent<Image>();
			this.woodBackground    = base.transform.FindChild("MechIcon/Wood").GetComponent<Image>();
		}

		/// <summary>
		/// Each background is shown only if its GameObject name exactly equals set. "Iron" shows
		/// only the Iron child, and a string that matches no child hides all four.
		/// </summary>
		public void EnableBackground(string set)
		{
			crystalBackground.gameObject.SetActive(crystalBackground.name == set);
			stoneBackground.gameObject.SetActive(stoneBackground.name == set);
			ironBackground.gameObject.SetActive(ironBackground.name == set);
			woodBackground.gameObject.SetActive(woodBackground.name == set);
		}

		public void SetMech(CharacterEntity entity)
		{
			// The mech type string must match a background child's name for any background to
			// appear.
			EnableBackground(entity.GetMechType());

			MechMakerComponent		  MechSet = entity.GetComponent<MechMakerComponent>();
			MechDetailService MechDetailService = GameController.instance.serviceManager.GetService<MechDetailService>();

			// Each icon is looked up from the mech type, the part's value and the matching
			// DetailType.
			this.headIcon.sprite = MechDetailService.GetIconOn(MechSet.MechType, MechSet.GetHead(), MechDetailService.DetailType.Head);
			this.bodyIcon.sprite = MechDetailService.GetIconOn(MechSet.MechType, MechSet.GetBody(), MechDetailService.DetailType.Body);
			this.handIcon.sprite = MechDetailService.GetIconOn(MechSet.MechType, MechSet.GetHands(), MechDetailService.DetailType.Hand);
			this.legIcon.sprite  = MechDetailService.GetIconOn(MechSet.MechType, MechSet.GetLegs(), MechDetailService.DetailType.Leg);
		}
	}
}
