/*
 * Checks how the shared game starts and how its splash screen ends, going through RunningGame. The
 * first test checks the order of the first screens that came on top, that all content loaded, and
 * that both saved-data managers got storage. The second test presses Start on the splash and
 * checks that the prompt is still drawn while the splash fades out, before the main menu comes up.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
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

            // StartScreens keeps growing as later frames bring new screens on top, so only its
            // first three entries are compared.
            Assert.Equal(new GameplayLib.GameState[] { game.StateTitleIntro, game.StateSplashScreen, game.StateMainMenu },
                RunningGame.StartScreens.GetRange(0, 3));
            Assert.Equal(ContentLoadingState.AllLoaded, game.GetLoadingState());
            Assert.NotNull(game.optionsManager.Storage);
            Assert.NotNull(game.HighScoreManager.Storage);
        }

        [Fact]
        public void StartOnTheSplashFadesThePromptOutBeforeTheMainMenu()
        {
            MatchemGame game = RunningGame.Game;
            // Showing only the splash makes it the top screen again, whatever an earlier test left
            // on the shared game.
            RunningGame.ShowOnly(game.StateSplashScreen);
            RunningGame.Frame();
            Texture2D prompt = RunningGame.Field<Texture2D>(game.StateSplashScreen, "SpritePress");
            RunningGame.Press(Buttons.Start);
            RunningGame.RunUntil(() => RunningGame.Field<object>(game.StateSplashScreen, "SplashScreenTransition").ToString() == "FadeOut");

            Assert.Contains(RunningGame.DrawnSprites(game.StateSplashScreen), sprite => sprite.Sprite == prompt);
            RunningGame.RunUntil(() => RunningGame.Top == game.StateMainMenu, 100000);     // the half-second fade takes many quick frames
        }
    }
}
