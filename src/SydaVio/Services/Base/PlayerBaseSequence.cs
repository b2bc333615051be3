/*
 * Represents one named building chain: its place steps in file order, and currentIndex, the number
 * of steps already applied, which is also the saved progress. GetNextItem returns the step at the
 * cursor, optionally only when its level requirements hold. Process applies that step and moves
 * the cursor on.
 */
using SydaVio.Achievements;
using SydaVio.Core;
using SydaVio.Extensions;
using System.Xml;
using System.Xml.Serialization;

namespace SydaVio.Services.Base
{
	public class PlayerBaseSequence
	{
		[XmlArray("items")]
        [XmlArrayItem(typeof(PlayerBaseItem))]
        public PlayerBaseItem[] items;

		[XmlAttribute("name")]
		public string name;

		[XmlAttribute("visible")]
		public bool visible;

		[XmlAttribute("currentIndex")]
		public int currentIndex = 0;

		public PlayerBaseSequence(XmlNode node)
		{
			XmlNodeList itemNodes = node.SelectNodes("place");
            items = new PlayerBaseItem[itemNodes.Count];
			for (int i = 0; i < itemNodes.Count; i++)
			{
				XmlNode tmpNode = itemNodes[i];
                items[i] = new PlayerBaseItem(tmpNode);
			}

			name = node.GetStringAttribute("name", "");
			// A chain is visible unless its element says otherwise.
			visible = node.GetBoolAttribute("visible", true);
			currentIndex = 0;
		}

        public PlayerBaseSequence()
        {}

        public PlayerBaseItem GetNextItem(bool checkRequirements = true)
		{
			if (currentIndex < items.Length)
			{
                PlayerBaseItem item = items[currentIndex];
				if (checkRequirements)
				{
					if (item.CheckRequirements())
						return item;
				} else
					return item;
			}
			return null;
		}

		public void Process(bool costMode = true)
		{
			if (currentIndex < items.Length)
			{
				items[currentIndex].Process(costMode);

                GameController.Service<AchievementService>().ProcessEvent("BASE_BUILDING", this.name);
				AudioHelper.PostEvent("Play_Build_Item");
			}

			// The cursor advances even when no step is left, so GetCurrentCount can exceed
			// GetCount after extra calls.
			currentIndex++;
		}

		public int GetCurrentCount()
		{
			return currentIndex;
		}

		public int GetCount()
		{
			return items.Length;
		}

        internal PlayerBaseItem GetFirstItem()
        {
            // Throws on a chain that has no place elements.
            return items[0];
        }
    }
}
