/*
 * Shows one tree node, identified by id, using four state images of which exactly one is active.
 * UpdateVisual asks CharacterTaskService about this id within the set chosen in the hero window's
 * mech selector. It picks on or off by completion, lets locked override that, and lets selected
 * override both. It then tints images linked through UIRefHelper components.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.Core;
using SydaVio.Services;

namespace SydaVio.UI.UISystem.HeroWindow
{
	class UITreeItem : MonoBehaviour
	{
		public string id;

		public Image[] stateImages;
		Image m_Icon;

		/// <summary>
		/// The enum values double as indices into stateImages and must match the order Awake fills
		/// it.
		/// </summary>
		public enum eState
		{ on = 0, off, selected, locked }

		public void Awake()
		{
			this.stateImages = new Image[4];
			this.stateImages[0] = this.transform.FindChild("on").GetComponent<Image>();
			this.stateImages[1] = this.transform.FindChild("off").GetComponent<Image>();
			this.stateImages[2] = this.transform.FindChild("selected").GetComponent<Image>();
			this.stateImages[3] = this.transform.FindChild("locked").GetComponent<Image>();
			this.m_Icon = this.transform.FindChild("icon").GetComponent<Image>();
		}

		public void SetIcon(Sprite sprite)
		{
			this.m_Icon.sprite = sprite;
		}

		/// <summary>
		/// Activates only the image at the state's index and deactivates the rest.
		/// </summary>
		public void SetState(eState state)
		{
			for (int i = 0; i < this.stateImages.Length; i++)
			{
				if (i == (int)state)
				{
					this.stateImages[i].gameObject.SetActive(true);
				}
				else
				{
					this.stateImages[i].gameObject.SetActive(false);
				}
			}
		}

		public void UpdateVisual(bool selected)
		{
			// isActive is true only for a completed, unlocked node, and selection does not change
			// it. A completed node that is also selected shows the selected image, and its linked
			// images keep full color.
			bool isActive = false;
			UIHeroWindow window = GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>();
			if (GameController.Service<CharacterTaskService>().IsFullyCompleted(window.GetControl<UICharacterTaskMechSelectorControl>().GetSetName(), this.id))
			{
				isActive = true;
				this.SetState(eState.on);
			}
			else
			{
				this.SetState(eState.off);
			}
			if (GameController.Service<CharacterTaskService>().IsLocked(window.GetControl<UICharacterTaskMechSelectorControl>().GetSetName(), this.id))
			{
				isActive = false;
				this.SetState(eState.locked);
			}
			if (selected)
			{
				this.SetState(eState.selected);
			}

			if (GetComponent<UIRefHelper>() != null)
			{
				UIRefHelper[] editorRefs = GetComponents<UIRefHelper>();
				for (int i = 0; i < editorRefs.Length; i++)
				{
					Image img = editorRefs[i].reference.GetComponent<Image>();
					// Inactive nodes dim linked images to half grey at half alpha.
					img.color = isActive ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 0.5f);

				}
			}
		}
	}
}
