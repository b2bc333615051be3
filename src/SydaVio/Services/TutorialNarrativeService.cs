/*
 * Shows tutorial cards one at a time from a FIFO queue whose head is the only enabled card. Cards
 * are built from named card elements in data/config/tutorial.xml, global events are passed to the
 * head card, and Update retires a completed head and enables the next. A per-name counter
 * dictionary, kept across saves by Serialize and Deserialize, limits repeats, and a shared
 * 40-second cooldown spaces out once and twice requests.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.UI.UISystem.MechWindow;
using System;
using SydaVio.UI.UISystem.TutorialHelpers;
namespace SydaVio.Services
{
	public class TutorialNarrativeService : BaseService
	{
		private Transform transform;
		private XmlDocument xmlDocument;
		/// <summary>
		/// Counts shows per card name and marks mech help-window keys as seen, in one shared key
		/// space.
		/// </summary>
		private Dictionary<string, int> data = new Dictionary<string, int>();
		private float previousTutorialTimeout = 0f;
		private Queue<TutorialNarrativeCard> cardQueue = new Queue<TutorialNarrativeCard>();

		public TutorialNarrativeService()
		{
			GlobalEvents.AttachToEvent("*", OnGlobalEventExecuted);
			transform = GameObject.Find("ui-tutorial-narrative").transform;
			xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = new XmlDummyResolver();
			xmlDocument.Load(PathUtils.GetPath("data/config/tutorial.xml"));
		}
		public TutorialNarrativeService(Dictionary<string, int> data)
		{
			GlobalEvents.AttachToEvent("*", OnGlobalEventExecuted);
			this.data = data;
			transform = GameObject.Find("ui-tutorial-narrative").transform;
			xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = new XmlDummyResolver();
			xmlDocument.Load(PathUtils.GetPath("data/config/tutorial.xml"));
		}
		public override void OnServiceStart()
		{
			base.OnServiceStart();
		}
		private void OnGlobalEventExecuted(string arg1, object[] arg2)
		{
			CheckEvent(arg1);
		}
		private void CheckEvent(string eventName)
		{
			if (cardQueue.Count > 0)
			{
				cardQueue.Peek().CheckEvent(eventName);
			}
		}
		public override bool NeedUpdate()
		{
			return true;
		}
		public override void Update()
		{
			if (previousTutorialTimeout > 0f)
			{
				previousTutorialTimeout -= Time.deltaTime;
			}
			if (cardQueue.Count > 0)
			{

				// A completed head is dequeued and disabled before the next is enabled, so only
				// one card is enabled at a time; an incomplete head gets its own Update.
				if (cardQueue.Peek().IsComplete())
				{
					DisableCard(cardQueue.Dequeue());
					NextCard();
				}
				else
				{
					cardQueue.Peek().Update();
				}
			}
			base.Update();
		}
		private void DisableCard(TutorialNarrativeCard card)
		{
			card.Disable();
		}
		private void EnableCard(TutorialNarrativeCard card)
		{
			card.Enable();
		}
		private void NextCard()
		{
			if (cardQueue.Count > 0)
			{
				EnableCard(cardQueue.Peek());
			}
		}
		public void PushCard(TutorialNarrativeCard card)
		{
			cardQueue.Enqueue(card);
			// Only the push that makes the queue non-empty enables its card; later ones wait for
			// Update.
			if (cardQueue.Count == 1)
			{
				NextCard();
			}
		}


		public void PushMechInfo(GameEntity mech)
		{
			string helpWindow = mech.config.GetString("helpwindow", "");
			string helpTitle = mech.config.GetString("helptitle","");

			if (!data.ContainsKey(helpWindow))
			{
				data.Add(helpWindow, 1);
				GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().SetActive(true);
				GameController.Service<UIWindowServices>().GetWindow<UIMechWindow>().Setup(helpWindow, helpTitle);
			}
		}


		public void PushCardTwice(string name)
		{
			if (!data.ContainsKey(name))
			{
				// The entry exists even when the cooldown blocks the push. Example: the first call
				// sets count 1 and cooldown 40; a second succeeds only after 40 seconds of Update,
				// and a third never does.
				data.Add(name, 0);
			}
			if (previousTutorialTimeout <= 0f && data.ContainsKey(name) && data[name] < 2)
			{
				data[name]++;
				PushCard(name);
				previousTutorialTimeout = 40f;
			}
		}
		public void PushCardOnce(string name)
		{
			if (!data.ContainsKey(name))
			{
				data.Add(name, 0);
			}
			if (previousTutorialTimeout <= 0f && data.ContainsKey(name) && data[name] < 1)
			{
				data[name]++;
				// Count and cooldown advance even if PushCard finds no card node with this name.
				PushCard(name);
				previousTutorialTimeout = 40f;
			}
		}
		public void PushCard(string name)
		{
			// Matches a direct child of the root by its name attribute; the node's class attribute
			// names the card type, which is constructed with (Transform, XmlNode).
			XmlNode cardNode = xmlDocument.DocumentElement.SelectSingleNode(string.Format("card[@name='{0}']", name));
			if (cardNode != null)
			{
				string type = cardNode.GetStringAttribute("class", "");
				Type classType = CodeLoader.instance.LoadClass(type);
				PushCard(Activator.CreateInstance(classType, transform, cardNode) as TutorialNarrativeCard);
			}
		}

		public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			base.Serialize(directory, dt, dtWorld);
			dt["tutorialdata"] = new Dictionary<string, int>(data);
		}
		public static TutorialNarrativeService Deserialize(string directory, Hashtable dt, Hashtable dtWorld)
		{
			Dictionary<string, int> tutorialdata = dt["tutorialdata"] as Dictionary<string, int>;
			// A missing or non-dictionary entry gives an empty history.
			return new TutorialNarrativeService(tutorialdata ?? new Dictionary<string, int>());
		}
	}
}
