/*
 * Starts a new game from the main menu and checks the loaded world, the player entity and its
 * active current character.
 */
using SydaVio.Core;
using UnityEngine;
using Xunit;

namespace SydaVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewGameFromTheMainMenuLoadsTheWorldWithThePlayer()
        {
            // Counted before the start, so exceptions raised while the world loads also fail this
            // test.
            int exceptions = Engine.exceptionCount;
            World.NewGame();

            Assert.True(GameController.isLoaded);
            Assert.NotNull(GameController.instance.playerEntity);
            Assert.True(GameController.instance.playerEntity.GetCurrentCharacter().gameObject.activeInHierarchy);
            Assert.Equal(exceptions, Engine.exceptionCount);
        }
    }
}
