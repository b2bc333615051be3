/*
 * Opens trading with the entity in the "Entity" meta value only when the player's reputation with
 * it reaches the entity's "reputationRequired" config value, which defaults to 5. Below that
 * threshold, a tutorial card is pushed and a refusal dialogue for the entity's fraction is shown
 * instead. Otherwise, the trade grid from the entity's tradeXmlTemplate is rebuilt when
 * IsNeedRebuild allows it, then shown with the entity's tradeIcon.
 */
namespace SydaVio.GoliathScriptMachine.Actions.Trade {
	using global::GoliathScriptMachine;
	using SydaVio.Core;
	using SydaVio.Entities;
	using SydaVio.Extensions.Components.Inventory;
	using SydaVio.Services;
	using SydaVio.UI.UISystem.HeroWindow;
	using SydaVio.Main.Services;
	using SydaVio.DialogueSystem;

	class ShowTradeMenuSimple : QuestPackNode {
		public override void Do() {
			var entity = GetMeta("Entity") as GameEntity;

			int currentReputation = GameController.Service<ReputationService>().GetReputation(entity);
			// Example: reputation 4 against the default of 5 is refused; reputation 5 trades.
			int reputationRequired = entity != null && entity.config != null ? entity.config.GetInt("reputationRequired", 5) : 5;
			if (currentReputation < reputationRequired) {
				GameController.Service<TutorialNarrativeService>().PushCard("reputation_required");

				string pic = null;
				if (entity != null && entity.config != null) {
					pic = entity.config.GetString("dialogueIcon", "");
				}

				// The threshold is stored as a string in the global context before that context is
				// passed to Show. A fraction name of "Wolves" gives the dialogue key
				// "trader_no_reputation_wolves".
				this.parent_machine.globalContext["reputationRequired"] = reputationRequired.ToString();
				GameController.Service<DialoguesService>().Show(pic, "trader_no_reputation_" + GameController.Service<ReputationService>().GetFractionName(entity).ToLower(), entity, this.parent_machine.globalContext);
				
				return;
			}

			var grid = GameController.Service<GridServiceManager>().GetGrid(entity.GUID, "data/config/trade/" + entity.config.GetString("tradeXmlTemplate", "") + ".xml", entity.config.GetInt("tradeMoney", 0));

			if (IsNeedRebuild(entity.GUID)) {
				RebuildGrid(grid, "data/config/trade/" + entity.config.GetString("tradeXmlTemplate", "") + ".xml", entity.config.GetInt("tradeMoney", 0));
			}

			GameController.Service<UIWindowServices>().GetWindowByName("inventory-window").SetActive(true);
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIExchangeControl>().Setup(grid, GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/chests/chest.png"), "_MENU_EXCHANGE", entity.config.GetString("tradeIcon", "data/textures/icons/traders/daemon.png"));
			GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().CloseByDistance();
		}

		/// <summary>
		/// Clears the grid, loads it from xml with tradeMoney and applies ChanceRemove(20). It then
		/// sets intData to a fifth of the grid's full price plus tradeMoney; for example, 1000 and
		/// 50 give 250.
		/// </summary>
		public void RebuildGrid(InventoryGrid grid, string xml, int tradeMoney) {
			grid.Clear();
			GameController.Service<GridServiceManager>().LoadFromXml(xml, grid, tradeMoney);
			grid.ChanceRemove(20);
			grid.intData = grid.GetFullPrice() / 5 + tradeMoney;
		}

		/// <summary>
		/// Returns true, and records the current day under guid + "_vartrade", once currentDay
		/// exceeds the stored day plus dayrot. A missing record counts as day -1000. With dayrot 2
		/// and a record of day 10, day 13 is the first day to rebuild.
		/// </summary>
		public bool IsNeedRebuild(string guid, int dayrot = 2) {
			object var = GameController.Service<GlobalStorageService>().GetKey(guid + "_vartrade");
			int day = 0;
			if (var == null) {
				day = -1000;
			} else {
				day = (int)var;
			}

			if (GameController.Service<DayTimeService>().currentDay > day + dayrot) {
				GameController.Service<GlobalStorageService>().SetKey(guid + "_vartrade", GameController.Service<DayTimeService>().currentDay);
				return true;
			}

			return false;
		}
	}
}
