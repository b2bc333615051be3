/*
 * Holds the player's coin count, pushes every change to the money control in the hero window and
 * raises EVENT_MONEY_CHANGED. Saving writes the count to the shared table under "coins", and
 * Deserialize builds a new service from that key.
 */
using System.Collections;
using System.Xml.Serialization;
using SydaVio.Achievements;
using SydaVio.Components.Character;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.HeroWindow;
using UnityEngine;

namespace SydaVio.Services.Money
{
    public class MoneyService : BaseService
    {
        public const string EVENT_MONEY_CHANGED = "EVENT_MONEY_CHANGED";

        private int coins;

        public MoneyService() {
            coins = 0;
        }

        public override bool NeedUpdate() {
            return false;
        }

        public override void OnServiceStart() {
            base.OnServiceStart();

            // Adding zero keeps the loaded count but refreshes the display, the event and the
            // achievement counter at start.
            Increase(0);
        }

        public override void Serialize(string directory, Hashtable data, Hashtable dtWorld)
        {
            Save(data);
            base.Serialize(directory, data, dtWorld);
        }

        public void Increase(int coins) {
            this.coins += coins;
            GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMoneyControl>().SetMoneyCount(this.coins);
            GlobalEvents.Execute(EVENT_MONEY_CHANGED);
            // Only increases update the "GOLIATH_MONEY" achievement counter; Decrease does not.
            GameController.Service<AchievementService>().SetRealtimeCounter("GOLIATH_MONEY", this.coins);
        }

        public void Decrease(int coins) {
            // Spending is all-or-nothing: with 50 coins, Decrease(50) leaves 0, while Decrease(51)
            // changes nothing and raises no event.
            if (CanDecrease(coins)) {
                this.coins -= coins;
                GameController.Service<UIWindowServices>().GetWindow<UIHeroWindow>().GetControl<UIMoneyControl>().SetMoneyCount(this.coins);
                GlobalEvents.Execute(EVENT_MONEY_CHANGED);
            }
        }

        public bool CanDecrease(int coins) {
            return this.coins >= coins;
        }

        public static MoneyService Deserialize(string directory, Hashtable data, Hashtable dtWorld) {
            var serv = new MoneyService();
            serv.Load(data);
            return serv;
        }

        public void Load(Hashtable data) {
            coins = (int)data["coins"];
        }

        public void Save(Hashtable data) {
            // Hashtable.Add throws if "coins" is already in the table.
            data.Add("coins", coins);
        }

        public int GetMoney() {
            return coins;
        }
    }
}
