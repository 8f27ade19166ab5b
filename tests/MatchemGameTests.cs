using Xunit;

namespace Matchem.Tests
{
    [Trait("Needs", "MatchemGame")]
    public class MatchemGameTests
    {
        [Fact]
        public void TheTitleGivesWayToTheSplashAndStartReachesTheMainMenuWithSavedDataManagers()
        {
            MatchemGame game = RunningGame.Game;

            Assert.Equal(new GameplayLib.GameState[] { game.StateTitleIntro, game.StateSplashScreen, game.StateMainMenu },
                RunningGame.StartScreens.GetRange(0, 3));
            Assert.Equal(ContentLoadingState.AllLoaded, game.GetLoadingState());
            Assert.NotNull(game.optionsManager.Storage);
            Assert.NotNull(game.HighScoreManager.Storage);
        }
    }
}
