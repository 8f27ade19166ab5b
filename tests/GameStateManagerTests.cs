/*
 * Checks GameStateManager's stack using RecordingState, which writes every call it receives into a
 * shared log. The expected order of Initialize, GotFocus, Update, Draw and Deinitialize across
 * states is then compared with that log. The single test grows the stack from one state to three
 * and shrinks it back. It checks that pushes, pops and replacements wait for the next Update, and
 * which states under the top still update and draw.
 */
using System.Collections.Generic;
using GameplayLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace Matchem.Tests
{
    public class GameStateManagerTests
    {
        /// <summary>
        /// passThrough answers both ShouldUpdatePrevious and ShouldDrawPrevious, so a state either
        /// shows the one below it for both or hides it for both.
        /// </summary>
        sealed class RecordingState : GameState
        {
            readonly string name;
            readonly List<string> log;
            readonly bool passThrough;

            public RecordingState(Game game, string name, List<string> log, bool pass_through)
                : base(game)
            {
                this.name = name;
                this.log = log;
                passThrough = pass_through;
            }

            public override bool ShouldUpdatePrevious { get { return passThrough; } }
            public override bool ShouldDrawPrevious { get { return passThrough; } }
            public override void Initialize() { log.Add(name + ".Initialize"); }
            public override void Deinitialize() { log.Add(name + ".Deinitialize"); }
            public override void Update(GameTime gameTime) { log.Add(name + ".Update"); }
            public override void Draw(GameTime gameTime) { log.Add(name + ".Draw"); }
            public override void GotFocus() { log.Add(name + ".GotFocus"); }
        }

        [Fact]
        public void QueuedChangesTakeEffectOnNextUpdateAndReachOnlyTheVisibleStates()
        {
            Game game = TestGame.Spare();
            {
                GameStateManager manager = new GameStateManager(game);
                List<string> log = new List<string>();
                GameTime time = new GameTime();

                manager.ChangeState(new RecordingState(game, "bottom", log, false), false);
                // The change is only queued; the stack stays empty until the next Update.
                Assert.Equal(0, manager.GetNumStates());
                manager.Update(time);
                Assert.Equal(new[] { "bottom.Initialize", "bottom.GotFocus", "bottom.Update" }, log);

                // a state that passes through lets the one underneath update and draw, upward
                log.Clear();
                manager.ChangeState(new RecordingState(game, "overlay", log, true), false);
                manager.Update(time);
                manager.Draw(time);
                // The state underneath updates and draws before the one above it.
                Assert.Equal(new[] { "overlay.Initialize", "overlay.GotFocus", "bottom.Update", "overlay.Update",
                    "bottom.Draw", "overlay.Draw" }, log);

                // an opaque state hides everything below it
                log.Clear();
                manager.ChangeState(new RecordingState(game, "top", log, false), false);
                manager.Update(time);
                manager.Draw(time);
                Assert.Equal(new[] { "top.Initialize", "top.GotFocus", "top.Update", "top.Draw" }, log);

                // popping is queued too, and focus returns to the new top
                log.Clear();
                manager.PopStates(2);
                // Still three: the two pops wait for Update.
                Assert.Equal(3, manager.GetNumStates());
                manager.Update(time);
                // Each pop gives focus to the state beneath before that state is popped in turn,
                // so overlay gets focus briefly. bottom is opaque and alone, so only it updates.
                Assert.Equal(new[] { "top.Deinitialize", "overlay.GotFocus", "overlay.Deinitialize", "bottom.GotFocus",
                    "bottom.Update" }, log);

                // a replacing change pops the old top before pushing the new one
                log.Clear();
                manager.ChangeState(new RecordingState(game, "next", log, false), true);
                manager.Update(time);
                // true replaces: bottom is deinitialized before next is initialized, leaving one
                // state.
                Assert.Equal(new[] { "bottom.Deinitialize", "next.Initialize", "next.GotFocus", "next.Update" }, log);
                Assert.Equal(1, manager.GetNumStates());
            }
        }
    }
}
