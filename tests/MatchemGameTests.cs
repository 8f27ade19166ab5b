using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Matchem.Tests
{
    public class MatchemGameTests
    {
        [Fact]
        public void TheTitleGivesWayToTheSplashAndStartReachesTheMainMenuWithSavedDataManagers()
        {
            MatchemGame game = TestGame.StartMatchem();
            Assert.Same(game.StateTitleIntro, TestGame.TopState(game));
            Assert.Equal(ContentLoadingState.AllLoaded, game.GetLoadingState());

            TestGame.RunUntil(game, () => TestGame.TopState(game) == game.StateSplashScreen);
            game.RunOneFrame();
            Assert.Same(game.StateSplashScreen, TestGame.TopState(game));

            TestGame.PadOf(game).SetButton(Buttons.Start, true);
            game.RunOneFrame();
            TestGame.PadOf(game).SetButton(Buttons.Start, false);
            TestGame.RunUntil(game, () => TestGame.TopState(game) == game.StateMainMenu);

            Assert.NotNull(game.optionsManager.Storage);
            Assert.NotNull(game.HighScoreManager.Storage);
        }
    }
}
