/*
 * Gives the current pack's reward to the player and applies its reputation changes. A reward that
 * names a drop sequence yields that sequence's next item. Otherwise the reward is a comma list of
 * item ids with optional counts, each added to the inventory. Reputation is a comma list of
 * faction:amount pairs.
 */
using GoliathScriptMachine;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.QuestSystem;
using SydaVio.Main.Services;
using SydaVio.Main.Interfaces;
using UnityEngine;
using Random = UnityEngine.Random;
using SydaVio.Services.DropSequence;

namespace SydaVio.GoliathScriptMachine.Actions.Quest
{
internal class RewardPackToPlayerAction : ScriptNode {
	public override void Do()
	{		
		var packname = GetStringFromContextRecursively("pack_id");
		var pack = GameController.Service<QuestStoryManager>().GetPack(packname);
		var reward = pack.GetReward();
		Debug.LogWarning(string.Format("Reward for pack {0} {1} ", pack.filename, reward));
		if(!string.IsNullOrEmpty(reward))
		{
			if(GameController.Service<DropSequenceService>().HaveSequence(reward))
			{
				// A null next item adds nothing.
				var curItem = GameController.Service<DropSequenceService>().GetNextItem(reward);
				if(curItem != null)
					GameController.Service<InventoryService>().AddItem(curItem, "inventory");					
			
			} else {			
			
				var itemsList = reward.Split(new []{","}, System.StringSplitOptions.RemoveEmptyEntries);
				foreach(var item in itemsList)
				{
					// An entry with a colon is item:count, so "A:3" adds three of A, and a
					// non-numeric count skips the entry. An entry without a colon adds one item.
					if(item.IndexOf(':') > -1)
					{
						var splitedItem = item.Split(new [] { ':' });
						if(splitedItem.Length == 0)
						{
							continue;
						}
						else
						{
							var index = 0;
							if(int.TryParse(splitedItem[1], out index))
							{
								GameController.Service<InventoryService>().AddItem(splitedItem[0], index, null, "inventory", true);
							}
						}
					} else {
						GameController.Service<InventoryService>().AddItem(item, 1, null, "inventory", true);
					}
				}
			}
		}

		// The pack is fetched again for its reputation string. For example, "f:5,g:-2" changes two
		// factions by name, and entries without a colon are skipped.
		var rep = GameController.Service<QuestStoryManager>().GetPack(packname).GetReputation();		
		if(!string.IsNullOrEmpty(rep))
		{
			var reputations = rep
				.Split(new []{","}, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(var item in reputations)
			{
				
				if(item.IndexOf(':') > -1)
				{
					var splitedItem = item.Split(new [] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
					var f = splitedItem[0];
					// The amount after the colon must be integer text for int.Parse.
					var r = int.Parse(splitedItem[1]);	
					GameController.Service<ReputationService>().ChangeReputation(f, r);				
				}
			}
		}
	}
}
}
