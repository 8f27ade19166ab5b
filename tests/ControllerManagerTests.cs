/*
 * Checks how ControllerManager turns the shared virtual pad into per-player game actions under the
 * main-menu map. It covers edge-triggered presses, held-button repeats, stick thresholds,
 * registration and sign-out. The constructor makes a new manager on a spare game for each test.
 * Dispose releases everything the tests may have left set, because every test uses the one pad.
 * Frame moves time to an absolute second count and passes the gap since the previous call as the
 * elapsed time.
 */
using System;
using ControllerLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Stubs;
using Xunit;

namespace Matchem.Tests
{
    public class ControllerManagerTests : IDisposable
    {
        /// <summary>
        /// This pad is the shared one from TestGame, so state set here can be seen by later tests
        /// until Dispose clears it.
        /// </summary>
        readonly VirtualGamePad pad = TestGame.Pad;
        readonly ControllerManager manager;
        double seconds;

        public ControllerManagerTests()
        {
            ControllerManager.Create(TestGame.Spare(), (int)GameAction.Count);
            manager = ControllerManager.Instance;
            manager.GamePadMap = GameControllerActions.GamePadMapMainMenu;
        }

        public void Dispose()
        {
            pad.SetButton(Buttons.A, false);
            pad.SetButton(Buttons.DPadDown, false);
            pad.SetLeftStick(Vector2.Zero);
        }

        void Frame(double at)
        {
            // Example: Frame(1) and then Frame(1.1) give a GameTime of total 1.1 s with elapsed
            // 0.1 s.
            manager.Update(new GameTime(TimeSpan.FromSeconds(at), TimeSpan.FromSeconds(at - seconds)));
            seconds = at;
        }

        bool Fired(GameAction action)
        {
            // Actions are looked up by their integer index for player One, matching the count
            // given to Create.
            return manager.GetAction((int)action, PlayerIndex.One);
        }

        [Fact]
        public void APressFiresItsActionOnceOnTheEdge()
        {
            manager.RegisterController(PlayerIndex.One);
            pad.SetButton(Buttons.A, true);
            Frame(1);
            Assert.True(Fired(GameAction.Select));
            Assert.False(Fired(GameAction.Back));
            Frame(2);
            // A button still held on the next frame is not a new edge, so Select does not fire
            // again.
            Assert.False(Fired(GameAction.Select));
        }

        [Fact]
        public void AHeldButtonRepeatsAfterItsIntervalAndNotBefore()
        {
            manager.RegisterController(PlayerIndex.One);
            pad.SetButton(Buttons.DPadDown, true);
            Frame(1);
            Assert.True(Fired(GameAction.Down));
            // After 0.1 s of holding, Down is quiet; after 0.3 s it fires again. The repeat
            // interval is therefore longer than 0.1 s and at most 0.3 s.
            Frame(1.1);
            Assert.False(Fired(GameAction.Down));
            Frame(1.3);
            Assert.True(Fired(GameAction.Down));
        }

        [Fact]
        public void TheStickFiresItsDirectionPastTheMapsSensitivity()
        {
            // the gameplay map (0.55) is built after the menu map (0.90): each keeps its own
            GameControllerActions.GamePadMapGamePlay.ToString();
            manager.RegisterController(PlayerIndex.One);
            pad.SetLeftStick(new Vector2(0, 0.7f));
            Frame(1);
            // 0.7 falls short of the menu map's 0.90 sensitivity.
            Assert.False(manager.GetAnalogLeftState((int)GameAction.Up, PlayerIndex.One));
            pad.SetLeftStick(new Vector2(0, 1));
            Frame(2);
            Assert.True(manager.GetAnalogLeftState((int)GameAction.Up, PlayerIndex.One));
            // Up is +Y on the stick, so a full push up does not count as Down.
            Assert.False(manager.GetAnalogLeftState((int)GameAction.Down, PlayerIndex.One));
        }

        [Fact]
        public void APadThatIsNotRegisteredFiresNothing()
        {
            // No RegisterController call here, so pad One's press maps to nothing.
            pad.SetButton(Buttons.A, true);
            Frame(1);
            Assert.False(Fired(GameAction.Select));
        }

        [Fact]
        public void SigningOutDeregistersThatPad()
        {
            SignedInGamer gamer = SignedInGamer.SignIn(PlayerIndex.One, "Player");
            manager.RegisterController(PlayerIndex.One);
            pad.SetButton(Buttons.A, true);
            Frame(1);
            gamer.SignOut();
            Assert.DoesNotContain(PlayerIndex.One, manager.ActivePlayerIndices);
            Assert.False(Fired(GameAction.Select));     // its press goes with it
        }

        [Fact]
        public void CreatingTheManagerAgainReplacesTheOldOneOnTheGame()
        {
            Game game = TestGame.Spare();
            ControllerManager.Create(game, (int)GameAction.Count);
            ControllerManager old = ControllerManager.Instance;
            old.RegisterController(PlayerIndex.One);
            // The second Create is on the same game, whose components and service entry now belong
            // to the new manager.
            ControllerManager.Create(game, (int)GameAction.Count);

            Assert.DoesNotContain(old, game.Components);
            Assert.Same(ControllerManager.Instance, game.Services.GetService(typeof(IControllerManager)));
            SignedInGamer.SignIn(PlayerIndex.One, "Player").SignOut();
            Assert.Contains(PlayerIndex.One, old.ActivePlayerIndices);     // the old one hears no more sign-outs
        }
    }
}
