using System.Linq;
using SydaVio.Core;
using SydaVio.DialogueSystem;
using SydaVio.Entities.Enemies;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Host;
using SydaVio.QuestSystem;
using SydaVio.QuestSystem.Quests;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SydaVio.Tests
{
    // The watchman of the start room: his conditions (data/conditionsForNPC/watchman.xml) and the random help quest he
    // gives (CreateRandomHelpQuestAction, qpacks/random_help_quest_simple).
    public class HelpQuestTests
    {
        const string Window = "UI/Canvas/ui-dialogues/";

        static GameEntity Hero { get { return GameController.instance.playerEntity.GetCurrentCharacter(); } }

        /// <summary>
        /// Find gives null once the dialogue window is closed, so this is only called while the
        /// window is open.
        /// </summary>
        static string Say(string path) { return GameObject.Find(Window + path).GetComponent<Text>().text; }

        static void TalkTo(GameEntity someone)
        {
            World.WalkUpTo(Hero.transform, someone.transform);
            Program.Execute("press E");
            // Ten frames for the dialogue to open after E.
            Program.Run(10);
        }

        /// <summary>
        /// First throws if no entity's name starts with Watchman.
        /// </summary>
        static GameEntity Watchman { get { return Object.FindObjectsOfType<EnemyEntity>().First(e => e.name.StartsWith("Watchman")); } }

        // The newcomer (who carries the old letter) talks to the watchman: his conditions open the help dialogue; "Do you
        // need help?" gives the quest once, and the gnark with the axe waits at the landing place; found there, he
        // turns to the hero, and talked to, he completes it.
        [Fact]
        public void TheWatchmanGivesTheHelpQuestAndFindingTheGnarkCompletesIt()
        {
            World.NewGame();
            int exceptions = Engine.exceptionCount;
            var quests = GameController.Service<SydaVio.QuestSystem.QuestSystem>();
            int count = quests.GetQuests().Count;

            TalkTo(Watchman);
            Assert.True(GameController.Service<DialoguesService>().enabled);
            Assert.Equal("You came with the letter? Then you are the newcomer. Keep your eyes open out there.", Say("talks/Text"));
            Assert.Equal("Do you need help?", Say("answers/answer1/text"));
            Program.Click(Window + "answers/answer1");
            Assert.Equal(count + 1, quests.GetQuests().Count);
            IQuestInterface help = quests.GetQuests().Last();
            Assert.Equal("Someone asked for help", help.GetHeader());
            Assert.Equal(eQuestStatus.RUNNING, help.GetStatus());
            Program.Click(Window + "answers/answer1");
            Program.Run(30);
            Assert.False(GameController.Service<DialoguesService>().enabled);

            // Talked to again, he gives no second quest.
            TalkTo(Watchman);
            Assert.Equal("Goodbye.", Say("answers/answer1/text"));
            Program.Click(Window + "answers/answer1");
            Program.Run(30);
            // Still one more than at the start: the second talk gave no quest.
            Assert.Equal(count + 1, quests.GetQuests().Count);

            // Single: the valley must hold exactly one axe gnark.
            GameEntity gnark = Object.FindObjectsOfType<EnemyEntity>().Single(e => e.name == "GnarkAxeEntity");
            Vector3 home = GameController.instance.playerEntity.homePosition;
            // Within 1 unit of the home position on the ground plane, that is, at the landing
            // place.
            Assert.True(Vector2.Distance(new Vector2(home.x, home.z), new Vector2(gnark.transform.position.x, gnark.transform.position.z)) < 1f);
            // Come to from behind, he turns to the hero (helpme.xml); talked to, he completes the quest.
            Hero.transform.position = gnark.transform.position - gnark.transform.forward * 4f;
            TalkTo(gnark);
            Assert.True(World.RunUntil(() => help.GetStatus() == eQuestStatus.COMPLETED, 60));
            Vector3 toHero = Hero.transform.position - gnark.transform.position;
            toHero.y = 0f;
            // A dot product above 0.9 means his facing is within about 26 degrees of the direction
            // to the hero.
            Assert.True(World.RunUntil(() => Vector3.Dot(gnark.transform.forward, toHero.normalized) > 0.9f, 300));
            Assert.Equal(exceptions, Engine.exceptionCount);
        }

        // Without the letter the watchman's conditions hold for nothing: talking to him opens no dialogue and gives no quest.
        [Fact]
        public void TheWatchmanSaysNothingToOneWithoutTheLetter()
        {
            World.NewGame();
            var inventory = GameController.Service<InventoryService>();
            // Every letter is removed, whatever the count, including none.
            inventory.RemoveItems("old_letter", inventory.GetItemCount("old_letter"));
            int count = GameController.Service<SydaVio.QuestSystem.QuestSystem>().GetQuests().Count;

            TalkTo(Watchman);
            Program.Run(30);
            Assert.False(GameController.Service<DialoguesService>().enabled);
            Assert.Equal(count, GameController.Service<SydaVio.QuestSystem.QuestSystem>().GetQuests().Count);
        }
    }
}
