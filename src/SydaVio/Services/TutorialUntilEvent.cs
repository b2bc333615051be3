/*
 * Tutorial text card that completes when a global event arrives whose name matches the value
 * attribute of its "event" child, compared case-insensitively through ToUpper on both sides.
 */
using System.Xml;
using SydaVio.Extensions;
using UnityEngine;
using SydaVio.UI.UISystem.TutorialHelpers;
namespace SydaVio.Services
{
	public class TutorialUntilEvent : TutorialNarrativeCardText
	{
		private string eventName;
		public TutorialUntilEvent(Transform parentTransform, XmlNode node) : base(parentTransform, node)
		{
			eventName = node.SelectSingleNode("event").GetStringAttribute("value", "");
		}
		public override void CheckEvent(string evName)
		{
			if (evName.ToUpper() == eventName.ToUpper())
			{
				isComplete = true;
			}
		}
		public override void Update()
		{
			base.Update();
		}
	}
}
