using System.Linq;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    public class DialogueTests
    {
        const string Window = "UI/Canvas/ui-dialogues/";

        static string Say(string path) { return GameObject.Find(Window + path).GetComponent<Text>().text; }

        static void Talk()
        {
            Program.Execute("press E");
            // The dialogue service must be enabled within 60 frames of E.
            Assert.True(World.RunUntil(() => GameController.Service<DialoguesService>().enabled, 60));
        }

        // Talking to the trader (E next to him) opens his dialogue; "Can you help me?" is offered only to a player
        // without a medkit and gives one; "Thank you." closes the dialogue and the game runs on.
        [Fact]
        public void TalkingToTheTraderAndAskingForHelpGivesAMedkit()
        {
            World.NewGame();
            Assert.True(World.RunUntil(() => !GameController.isPaused, 600));
            int exceptions = Engine.exceptionCount;
            InventoryService inventory = GameController.Service<InventoryService>();
            // All medkits are removed, because the trader offers help only to a player without
            // one.
            inventory.RemoveItems("medkit", inventory.GetItemCount("medkit"));
            Transform player = GameController.instance.playerEntity.GetCurrentCharacter().transform;
            // The start room's trader, the hero walked up to him (facing him).
            World.WalkUpTo(player, Object.FindObjectsOfType<GameEntity>().First(e => e.name == "Trader").transform);

            Talk();
            Assert.Equal("Hello, stranger. The spiders are restless tonight.", Say("talks/Text"));
            Assert.Equal("Can you help me?", Say("answers/answer1/text"));
            Assert.Equal("Goodbye.", Say("answers/answer2/text"));
            Program.Click(Window + "answers/answer1");
            Assert.Equal(1, inventory.GetItemCount("medkit"));
            Assert.Equal("Take this medkit. Stay alive.", Say("talks/Text"));
            // After the help, the first answer closes the dialogue. Within 30 frames the game must
            // be running, not paused.
            Program.Click(Window + "answers/answer1");
            Program.Run(30);
            Assert.False(GameController.Service<DialoguesService>().enabled);
            Assert.False(GameController.isPaused);

            // The player now holds a medkit, so the help answer is gone and "Goodbye." moves up to
            // answer1.
            Talk();
            Assert.Equal("Goodbye.", Say("answers/answer1/text"));
            Assert.Equal("Let's trade.", Say("answers/answer2/text"));
            Program.Click(Window + "answers/answer1");
            Program.Run(2);
            Assert.False(GameController.Service<DialoguesService>().enabled);
            Assert.Equal(1, inventory.GetItemCount("medkit"));

            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
