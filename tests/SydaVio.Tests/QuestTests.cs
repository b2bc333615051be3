/*
 * Checks that the intercom story's first quest pack, "first_steps", starts by itself in a new game
 * and completes only once two spider fangs are in the inventory. It then checks that the reward is
 * paid: 20 money and one medkit more than before. Money and medkits are read before items are
 * added, so the reward is checked as a difference. The test also fails if any engine exception is
 * raised along the way.
 */
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.QuestSystem;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using SydaVio.Services.Money;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class QuestTests
    {
        // The intercom story starts "First steps" by itself; two spider fangs (not one, not another item) complete it.
        [Fact]
        public void FirstStepsStartsAndCompletesWhenTwoSpiderFangsAreCollectedAndGivesItsReward()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            QuestPack pack = GameController.Service<QuestStoryManager>().GetStory("intercom").questPacks[0];
            Assert.Equal("first_steps", pack.directoryName);
            // Nothing in the test starts the pack; the story runner must do it within 2000 steps.
            Assert.True(World.RunUntil(() => GameController.Service<QuestStoryRunner>().IsRunning(pack), 2000));
            // The global:: prefix names the type by its full path, since QuestSystem alone would
            // resolve to the namespace SydaVio.QuestSystem.
            IQuestInterface quest = GameController.Service<global::SydaVio.QuestSystem.QuestSystem>().GetQuestById(pack.GetQuestId());
            Assert.Equal(eQuestStatus.RUNNING, quest.GetStatus());

            InventoryService inventory = GameController.Service<InventoryService>();
            int money = GameController.Service<MoneyService>().GetMoney(), medkits = inventory.GetItemCount("medkit");
            // Two stones and a single fang must not complete it: the wrong item and one fang
            // short.
            inventory.AddItem("stone", 2);
            inventory.AddItem("spider_fang", 1);
            // The condition is never true, so this just runs 100 steps, giving the quest time to
            // react before its status is checked.
            World.RunUntil(() => false, 100);
            Assert.Equal(eQuestStatus.RUNNING, quest.GetStatus());
            Assert.True(GameController.Service<QuestStoryRunner>().IsRunning(pack));

            inventory.AddItem("spider_fang", 1);
            Assert.True(World.RunUntil(() => pack.isCompleted, 1000));
            Assert.Equal(eQuestStatus.COMPLETED, quest.GetStatus());
            Assert.True(quest.IsRewarded());
            Assert.False(GameController.Service<QuestStoryRunner>().IsRunning(pack));
            Assert.Equal(money + 20, GameController.Service<MoneyService>().GetMoney());
            Assert.Equal(medkits + 1, inventory.GetItemCount("medkit"));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
