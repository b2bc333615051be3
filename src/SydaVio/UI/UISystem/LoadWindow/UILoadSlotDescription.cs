/*
 * Fills the detail panel for one saved slot: it loads the slot's screenshot PNG into a sprite and
 * writes the world, level, quest and date texts. Awake must find the named child paths before
 * Setup runs, because Setup writes straight into them.
 */
namespace SydaVio.UI.UISystem.LoadWindow
{
	using SydaVio.Helpers;
	using SydaVio.Profile;
	using SydaVio.UI.UISystem.Base;
	using UnityEngine;
	using UnityEngine.UI;

	public class UILoadSlotDescription : UIControl
	{
		private Image screenImage;
		private Text  worldName;
		private Text  playerLevel;
		private Text  questName;
		private Text  questDescription;
		private Text  saveDate;

		public override void Awake()
		{
			base.Awake();

			this.screenImage = base.transform.FindChild("screen-content/screen").GetComponent<Image>();

			this.worldName   = base.transform.FindChild("data/desc_1/worldName").GetComponent<Text>();
			this.playerLevel = base.transform.FindChild("data/desc_1/playerLevel").GetComponent<Text>();

			this.questName = base.transform.FindChild("data/desc_2/questName").GetComponent<Text>();
			this.questDescription = base.transform.FindChild("data/desc_2/questDescription").GetComponent<Text>();

			this.saveDate = base.transform.FindChild("data/desc_3/saveDate").GetComponent<Text>();
		}

		public void Setup(UserProfile.sSlotData slotData)
		{
			Texture2D image = goliath.core.databases.TextureDatabase.LoadTexturePNG(slotData.GetScreenFile());

			// The sprite covers the whole texture, uses the bottom-left corner as its pivot and
			// uses 100 pixels per unit.
			Sprite sprite = Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), Vector2.zero, 100f);
			
			screenImage.sprite = sprite;

			worldName.text   = T._(slotData.worldName);
			playerLevel.text = T._("_MENU_LOAD_LEVEL_NAME") + " " + slotData.playerLevel;

			// An empty or null quest name shows the fixed no-quest text instead of passing the
			// empty value to T._.
			questName.text        = string.IsNullOrEmpty(slotData.questName) ? T._("_MENU_LOAD_NO_QUEST_NAME") : T._(slotData.questName);
			questDescription.text = T._(slotData.questDescription);
			
			saveDate.text = slotData.date;
		}
	}
}
