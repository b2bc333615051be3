/*
 * Tutorial text card that ignores events and completes on the first Update where the player's
 * current character has full health.
 */
using System.Xml;
using SydaVio.Core;
using UnityEngine;
using SydaVio.UI.UISystem.TutorialHelpers;
namespace SydaVio.Services
{
	public class TutorialUntilHeal : TutorialNarrativeCardText
	{
		public TutorialUntilHeal(Transform parentTransform, XmlNode node) : base(parentTransform, node)
		{
		}
		public override void CheckEvent(string evName)
		{
		}
		public override void Update()
		{
			base.Update();
			// Once set, isComplete stays true.
			if (!isComplete && GameController.instance.playerEntity.GetCurrentCharacter().cachedHealthComponent.IsMaxAmount())
			{
				isComplete = true;
			}
		}
	}
}
