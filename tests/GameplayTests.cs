/*
 * Steers GamePlayState with pad presses through RunningGame's helpers and reads its private fields
 * by reflection. StartGame sets the mode in the options, starts a stage and runs frames until
 * ChapterIntro is false. Open walks the cursor across the six-column cell numbering with d-pad
 * presses and then presses A. GridCells lists the cells in use for the current chapter from the
 * static Grids table. PartnerOf finds the other cell with the same contents, so tests can open
 * matching or wrong pairs on purpose.
 */
using System.Linq;
using System.Reflection;
using Matchem.Logic;
using Matchem.States;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Matchem.Tests
{
    /// <summary>Plays GamePlayState as MatchemGame runs it, with the stand-in pad.</summary>
    [Trait("Needs", "MatchemGame")]
    public class GameplayTests
    {
        readonly MatchemGame game = RunningGame.Game;
        GamePlayState Play { get { return game.StateGamePlay; } }

        T Field<T>(string name)
        {
            return RunningGame.Field<T>(Play, name);
        }

        /// <summary>
        /// The array is read fresh on every access, so states and contents are always current.
        /// </summary>
        CellInfo[] Cells { get { return Field<CellInfo[]>("CellInfos"); } }

        /// <summary>Starts a game of the stage in the mode from the stage selection, as its A button does.</summary>
        void StartGame(GameMode mode, int stage)
        {
            game.optionsManager.Options.GameMode = mode;
            RunningGame.StartStage(stage);
            RunningGame.RunUntil(() => !Field<bool>("ChapterIntro"), 400);
        }

        void Press(Buttons button)
        {
            RunningGame.Press(button);
        }

        /// <summary>Moves the cursor to the cell with the d-pad and opens it with A.</summary>
        void Open(int cell)
        {
            while (Field<int>("CurrentCell") % 6 < cell % 6) Press(Buttons.DPadRight);
            while (Field<int>("CurrentCell") % 6 > cell % 6) Press(Buttons.DPadLeft);
            while (Field<int>("CurrentCell") / 6 < cell / 6) Press(Buttons.DPadDown);
            while (Field<int>("CurrentCell") / 6 > cell / 6) Press(Buttons.DPadUp);
            // Column is cell % 6 and row is cell / 6. Cell 8, for example, is column 2 of row 1:
            // the loops press right until column 2, down until row 1, then A opens it.
            Press(Buttons.A);
        }

        int[] GridCells()
        {
            // Grids is indexed by chapter, with X as the number of columns and Y as the number of
            // rows.
            Point grid = ((Point[])typeof(GamePlayState).GetField("Grids", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[Play.ChapterCount];
            // For a grid with X 3 and Y 2 this gives 0, 1, 2, 6, 7, 8, since the rows are always
            // six cells apart.
            return Enumerable.Range(0, grid.Y).SelectMany(row => Enumerable.Range(0, grid.X).Select(column => row * 6 + column)).ToArray();
        }

        int PartnerOf(int cell)
        {
            // First throws if no other cell shares the contents; the test below checks that every
            // avatar occurs twice.
            return GridCells().First(other => other != cell && Cells[other].Contents == Cells[cell].Contents);
        }

        void RunFrames(int frames)
        {
            RunningGame.RunFrames(frames);
        }

        [Fact]
        public void EachGridHoldsEveryAvatarExactlyTwice()
        {
            StartGame(GameMode.TimeAttack, 0);
            int[] cells = GridCells();
            Assert.Equal(6, cells.Length);
            // Grouping by contents must give only groups of two.
            Assert.All(cells.GroupBy(cell => Cells[cell].Contents), pair => Assert.Equal(2, pair.Count()));
        }

        [Fact]
        public void APaidStagePlaysAsAThirtySecondDemoInTrialMode()
        {
            Assert.False(game.StateStageSelection.StageDescriptions[2].FreeContent);
            StartGame(GameMode.TimeAttack, 2);
            // The range leaves room for time that runs down while StartGame plays frames through
            // the intro.
            Assert.InRange(Play.TimeLeft, 25000, 30000);
            StartGame(GameMode.TimeAttack, 0);
            Assert.InRange(Play.TimeLeft, 175000, 180000);
        }

        [Fact]
        public void AnAvatarSpeaksAgainEightToTwelveSecondsAfterItsVoiceEnds()
        {
            StartGame(GameMode.TimeAttack, 0);
            for (int voice = 0; voice < 10; ++voice)
            {
                // the game's first wait, then the wait after each voice (both count down together)
                Assert.InRange(Field<int>("AvatarVoiceDelayUntilNext") - Field<int>("VoicePlayTimeLeft"), 8000, 12000);
                // Zeroing the private delay and running one frame reaches the next voice without
                // waiting; the loop checks the new wait ten times.
                typeof(GamePlayState).GetField("AvatarVoiceDelayUntilNext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Play, 0);
                RunFrames(1);
            }
        }

        [Fact]
        public void AMatchingPairStaysOpenAndScoresWithTheFirstTryBonus()
        {
            StartGame(GameMode.TimeAttack, 0);
            int first = GridCells()[0], second = PartnerOf(first);
            Open(first);
            Open(second);
            Press(Buttons.DPadDown);    // a pair is judged once the cursor leaves it
            RunFrames(120);
            RunningGame.RunUntil(() => Play.TotalScore >= 600u);    // the score counts up over time

            Assert.Equal(CellState.Winner, Cells[first].State);
            Assert.Equal(CellState.Winner, Cells[second].State);
            Assert.Equal(500u + 100u, Play.TotalScore);    // first try, then 100 x (combo + 1)
            // One match so far, so the combo count is 1.
            Assert.Equal(1, Play.NumConsecutiveMatches);
        }

        [Fact]
        public void AWrongPairClosesAgainAndCostsATryInChallenge()
        {
            StartGame(GameMode.Challenge, 0);
            int tries = Play.NumMissesLeft;
            int first = GridCells()[0];
            // Any cell other than the first and its partner gives a wrong pair.
            int other = GridCells().First(cell => cell != first && cell != PartnerOf(first));
            Open(first);
            Open(other);
            // The miss is counted as soon as the second cell opens, before the pair closes.
            Assert.Equal(tries - 1, Play.NumMissesLeft);
            // Moving off the pair, down from the top row and up otherwise, keeps the cursor inside
            // the grid.
            Press(other / 6 == 0 ? Buttons.DPadDown : Buttons.DPadUp);
            RunFrames(90);

            Assert.Equal(CellState.Deselected, Cells[first].State);
            Assert.Equal(CellState.Deselected, Cells[other].State);
            Assert.Equal(0u, Play.TotalScore);
        }

        [Fact]
        public void ClearingTheGridAdvancesToTheNextChapter()
        {
            StartGame(GameMode.TimeAttack, 0);
            // A partner opened earlier is no longer Deselected, so each pair is opened only once.
            foreach (int cell in GridCells())
                if (Cells[cell].State == CellState.Deselected)
                {
                    int partner = PartnerOf(cell);
                    Open(cell);
                    Open(partner);
                }
            // The chapter transition state must come up first; play then returns as the top state
            // with the next chapter's grid.
            RunningGame.RunUntil(() => RunningGame.Top == game.StateChapterTransition);
            RunningGame.RunUntil(() => RunningGame.Top == Play);

            Assert.Equal(1, Play.ChapterCount);
            Assert.Equal(12, GridCells().Length);
            Assert.All(GridCells(), cell => Assert.Equal(CellState.Deselected, Cells[cell].State));
        }

        [Fact]
        public void RunningOutOfTimeEndsInTheResultsRecordsTheScoreAndReturnsToTheStageSelection()
        {
            StartGame(GameMode.TimeAttack, 0);
            int first = GridCells()[0];
            Open(first);
            Open(PartnerOf(first));
            RunFrames(60);
            // Setting the remaining time to zero makes the next frames end the game.
            Play.TimeLeft = 0;
            RunningGame.RunUntil(() => RunningGame.Top == game.StateLost);

            string stage = game.StateStageSelection.StageDescriptions[0].PackName;
            HighScore best = game.HighScoreManager.GetHighScoreData(stage, GameMode.TimeAttack);
            // The stored record is TrueScore, not the TotalScore shown on screen.
            Assert.Equal(Play.TrueScore, best.Scores[(int)GameMode.TimeAttack].Score);
            Assert.Equal("Player 1", best.Scores[(int)GameMode.TimeAttack].GamerTag);
            Assert.True(game.StateLost.NewRecord);

            Press(Buttons.A);   // skips the tally
            Press(Buttons.A);
            RunningGame.RunUntil(() => RunningGame.Top == game.StateStageSelection);

            // A lower Time Attack score is refused, while Challenge takes a score of 1 in its own
            // slot, so each mode keeps a separate record.
            Assert.False(game.HighScoreManager.Add(stage, GameMode.TimeAttack, Play.TrueScore - 1, "Other", false));
            Assert.True(game.HighScoreManager.Add(stage, GameMode.Challenge, 1, "Other", false));
            Assert.Equal(Play.TrueScore, game.HighScoreManager.GetHighScoreData(stage, GameMode.TimeAttack).Scores[(int)GameMode.TimeAttack].Score);
        }
    }
}
