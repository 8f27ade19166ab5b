/*
 * Drives the shared game's menus with pad presses and checks which screen ends up on top of the
 * state stack, reading the menus' own fields by reflection. Press, Choose, Back and MoveTo wrap
 * RunningGame so each test reads as a run of button presses; each press takes two frames, one with
 * the buttons down and one with them up. Every test begins with ShowOnly or StartStage, because
 * the game is shared and the screens and menu cursors of an earlier test stay as they were. Tests
 * that register a second controller or leave trial mode undo that in a finally block, so later
 * tests again see one pad in trial mode.
 */
using System.IO;
using System.Linq;
using Matchem.Logic;
using Matchem.Settings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Matchem.Tests
{
    /// <summary>The screens around the game, as MatchemGame runs them, driven by the stand-in pad.</summary>
    [Trait("Needs", "MatchemGame")]
    public class MenuTests
    {
        /// <summary>
        /// Reading RunningGame.Game starts the game on first use, so the first test to run pays for
        /// the whole start-up.
        /// </summary>
        readonly MatchemGame game = RunningGame.Game;

        GameplayLib.GameState Top { get { return RunningGame.Top; } }

        void Press(params Buttons[] buttons)
        {
            RunningGame.Press(buttons);
        }

        /// <summary>Presses A (with the other buttons given, in the same frame) on the screen and waits for the screen it leads to.</summary>
        void Choose(GameplayLib.GameState next, params Buttons[] with)
        {
            // A is appended to the buttons given, so all of them are down in the same frame; tests
            // pass a direction here to show it does not move the cursor before A is taken.
            Press(with.Append(Buttons.A).ToArray());
            // RunUntil fails the test if the screen has not come on top within its frame limit.
            RunningGame.RunUntil(() => Top == next);
        }

        void Back(GameplayLib.GameState to)
        {
            Press(Buttons.B);
            RunningGame.RunUntil(() => Top == to);
        }

        /// <summary>Moves a menu's cursor down to the item (the menus keep their cursor between visits).</summary>
        void MoveTo(GameplayLib.GameState menu, int item)
        {
            // The loop only presses down, so reaching an item above the cursor depends on the menu
            // moving on past its last item. The limit of six presses ends the loop if the item is
            // never reached, and the assert below then fails.
            for (int i = 0; i < 6 && RunningGame.Field<int>(menu, "CurrentMenuItem") != item; ++i)
                Press(Buttons.DPadDown);
            Assert.Equal(item, RunningGame.Field<int>(menu, "CurrentMenuItem"));
        }

        void ShowMainMenu()
        {
            // The background is pushed first so the main menu is on top; the two frames let both
            // screens run before the first press.
            RunningGame.ShowOnly(game.StateMainMenuBackground, game.StateMainMenu);
            RunningGame.RunFrames(2);
        }

        [Fact]
        public void TheMainMenuLeadsToTheModeSelectionAndToTheOptionsAndBack()
        {
            ShowMainMenu();
            Press(Buttons.Back);                        // hides the menu to watch the fireplace
            Assert.True(RunningGame.Field<bool>(game.StateMainMenu, "skipDraw"));
            Press(Buttons.Back);
            Assert.False(RunningGame.Field<bool>(game.StateMainMenu, "skipDraw"));
            // The menu is hidden once more so the direction pressed next can be seen bringing it
            // back.
            Press(Buttons.Back);
            Press(Buttons.DPadDown);                    // a direction shows it again too
            Assert.False(RunningGame.Field<bool>(game.StateMainMenu, "skipDraw"));

            // Item 0 of the main menu leads to the mode selection and item 1 to the options, as
            // the Choose calls below check.
            MoveTo(game.StateMainMenu, 0);
            Choose(game.StateGameModeSelection, Buttons.DPadDown);     // a direction with A does not move the chosen item
            Back(game.StateMainMenu);
            MoveTo(game.StateMainMenu, 1);
            Choose(game.StateOptionsMenu);
            Back(game.StateMainMenu);
        }

        [Fact]
        public void BothShouldersLetARatRunAsFastWithOnePadAsWithTwo()
        {
            ShowMainMenu();
            // The rats are read as a System.Array, and each one's fields through Field, so the
            // test needs no reference to their type.
            System.Array rats = RunningGame.Field<System.Array>(game.StateMainMenu, "SecretRats");
            // Both shoulders in the same frame start a rat, and Single fails unless exactly one
            // rat is in use.
            Press(Buttons.LeftShoulder, Buttons.RightShoulder);
            int rat = Enumerable.Range(0, rats.Length).Single(i => RunningGame.Field<bool>(rats.GetValue(i), "inUse"));
            System.Func<float> x = () => RunningGame.Field<Vector2>(rats.GetValue(rat), "rPos").X;
            // A fixed 100 ms frame makes the distance moved depend only on the rat's speed, so the
            // two updates can be compared directly.
            GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(100));

            float before = x();
            // Update is called directly rather than through a game frame, so only this step moves
            // the rat. The distance is before minus after, so a rat running towards lower x gives
            // a positive distance.
            game.StateMainMenu.Update(frame);
            float onePad = before - x();
            // With a second controller registered, the same 100 ms update must move the rat the
            // same distance, to three decimal places.
            ControllerLib.ControllerManager.Instance.RegisterController(PlayerIndex.Two);
            try
            {
                before = x();
                game.StateMainMenu.Update(frame);
                Assert.True(onePad > 0);
                Assert.Equal(onePad, before - x(), 3);
            }
            finally
            {
                // Deregistering in finally keeps later tests on one controller even when an assert
                // fails.
                ControllerLib.ControllerManager.Instance.DeregisterController(PlayerIndex.Two);
            }
        }

        [Fact]
        public void ChallengeStaysLockedInTrialModeAndTheChosenModeIsKept()
        {
            ShowMainMenu();
            // The mode is set beforehand, so the assert after choosing shows that the choice made
            // in the menu is the one kept.
            game.optionsManager.Options.GameMode = GameMode.TimeAttack;
            MoveTo(game.StateMainMenu, 0);
            Choose(game.StateGameModeSelection);
            Choose(game.StateStageSelection, Buttons.DPadDown);         // Time Attack, not the Challenge below it
            Assert.Equal(GameMode.TimeAttack, game.optionsManager.Options.GameMode);
            Back(game.StateGameModeSelection);
            // Item 1 is Challenge. In trial mode, A and thirty further frames must leave the mode
            // selection on top.
            MoveTo(game.StateGameModeSelection, 1);
            Press(Buttons.A);
            RunningGame.RunFrames(30);
            Assert.Same(game.StateGameModeSelection, Top);

            Guide.IsTrialMode = false;  // as if bought
            try
            {
                Choose(game.StateStageSelection);
                Assert.Equal(GameMode.Challenge, game.optionsManager.Options.GameMode);
                // A new OptionsManager on the same storage reads the file back, so this shows the
                // choice was saved and not only held in memory.
                Assert.Equal(GameMode.Challenge, new OptionsManager(game.optionsManager.Storage).Options.GameMode);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void TheStageSelectionBrowsesStartsTheChosenStageAndGoesBack()
        {
            // The whole stack under the stage selection is pushed, so Back has the mode selection
            // to return to.
            RunningGame.ShowOnly(game.StateMainMenuBackground, game.StateMainMenu, game.StateGameModeSelection, game.StateStageSelection);
            Press(Buttons.DPadRight);          // the next stage slides in
            // The index changes only as the next stage slides in, so the test waits frames rather
            // than checking right after the press.
            RunningGame.RunUntil(() => RunningGame.Field<int>(game.StateStageSelection, "currentStageIndex") == 1);
            Back(game.StateGameModeSelection);

            // Going back and in again keeps the browsed stage, so A starts stage 1, the same
            // description object the gameplay then holds.
            Choose(game.StateStageSelection);
            Press(Buttons.A);
            RunningGame.RunUntil(() => Top == game.StateGamePlay);
            Assert.Same(game.StateStageSelection.StageDescriptions[1], game.StateGamePlay.CurrentStage);
        }

        [Fact]
        public void TheOptionsStepWithinZeroToAHundredAndAreSavedOnLeaving()
        {
            ShowMainMenu();
            MoveTo(game.StateMainMenu, 1);
            Choose(game.StateOptionsMenu);
            MoveTo(game.StateOptionsMenu, 0);
            // Twelve presses to the right must leave the music volume at 100, so the value stops
            // at the top rather than passing it.
            for (int i = 0; i < 12; ++i)
                Press(Buttons.DPadRight);               // music volume
            Assert.Equal(100, game.optionsManager.Options.MusicVolume);
            MoveTo(game.StateOptionsMenu, 1);
            for (int i = 0; i < 12; ++i)
                Press(Buttons.DPadLeft);                // sound volume
            Assert.Equal(0, game.optionsManager.Options.SoundVolume);
            // Item 3 holds the lightning effect, and one press to the right flips it whatever its
            // current value.
            MoveTo(game.StateOptionsMenu, 3);
            bool lightning = game.optionsManager.Options.LightningEffect;
            Press(Buttons.DPadRight);
            Assert.Equal(!lightning, game.optionsManager.Options.LightningEffect);
            Back(game.StateMainMenu);

            // A new OptionsManager reads the storage, so these asserts pass only if leaving the
            // options wrote all three values.
            Options saved = new OptionsManager(game.optionsManager.Storage).Options;
            Assert.Equal(100, saved.MusicVolume);
            Assert.Equal(0, saved.SoundVolume);
            Assert.Equal(!lightning, saved.LightningEffect);
        }

        [Fact]
        public void TheCreditsOpenFromTheOptionsAndBReturns()
        {
            ShowMainMenu();
            MoveTo(game.StateMainMenu, 1);
            Choose(game.StateOptionsMenu);
            // Item 4 opens the credits, and the direction pressed with A must not move the cursor
            // off it; sixty frames let the credits run before B.
            MoveTo(game.StateOptionsMenu, 4);
            Choose(game.StateCreditsScreen, Buttons.DPadDown);
            RunningGame.RunFrames(60);
            Back(game.StateOptionsMenu);
        }

        [Fact]
        public void StartPausesTheGameWhoseMenuResumesOpensTheOptionsAndStartsANewGame()
        {
            RunningGame.StartStage(0);
            Press(Buttons.Start);
            RunningGame.RunUntil(() => Top == game.StateInGameMenu);
            // The time left is read while the game is paused and must not change over the next
            // thirty frames.
            int time = game.StateGamePlay.TimeLeft;
            RunningGame.RunFrames(30);
            Assert.Equal(time, game.StateGamePlay.TimeLeft);
            Choose(game.StateGamePlay);                 // Resume

            Press(Buttons.Start);
            RunningGame.RunUntil(() => Top == game.StateInGameMenu);
            // Item 2 of the in-game menu opens the options, and B from there returns to the
            // in-game menu rather than to the main menu.
            MoveTo(game.StateInGameMenu, 2);
            Choose(game.StateOptionsMenu);
            Back(game.StateInGameMenu);

            // A score is set first so that its reset to zero after New Game can be seen.
            game.StateGamePlay.TotalScore = 700;
            MoveTo(game.StateInGameMenu, 1);            // New Game
            Choose(game.StateConfirmScreen, Buttons.DPadDown);
            // The confirm screen opens on No, so Up is needed to reach Yes before A leads on to
            // the chapter transition.
            Press(Buttons.DPadUp);                      // Yes
            Choose(game.StateChapterTransition, Buttons.DPadDown);
            RunningGame.RunUntil(() => Top == game.StateGamePlay);
            // Score and chapter count both back at zero show that a fresh game began.
            Assert.Equal(0u, game.StateGamePlay.TotalScore);
            Assert.Equal(0, game.StateGamePlay.ChapterCount);
        }

        [Fact]
        public void TheConfirmScreenDefaultsToNoAndQuitLeavesToTheStageSelection()
        {
            RunningGame.StartStage(0);
            Press(Buttons.Start);
            RunningGame.RunUntil(() => Top == game.StateInGameMenu);
            // a second player signed in: one press still moves the cursor by one item
            ControllerLib.ControllerManager.Instance.RegisterController(PlayerIndex.Two);
            try
            {
                MoveTo(game.StateInGameMenu, 3);            // Quit Game
                Choose(game.StateConfirmScreen);
                // The confirm screen opens on item 1, No, even with a second controller signed in.
                Assert.Equal(1, RunningGame.Field<int>(game.StateConfirmScreen, "CurrentMenuItem"));
                Choose(game.StateInGameMenu);               // No

                Choose(game.StateConfirmScreen);
                Press(Buttons.DPadUp);                      // Yes
                // Yes on Quit Game leaves the game for the stage selection.
                Choose(game.StateStageSelection);
            }
            finally
            {
                ControllerLib.ControllerManager.Instance.DeregisterController(PlayerIndex.Two);
            }
        }
    }
}
