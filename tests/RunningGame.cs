using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameplayLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using RenderLib;
using Xunit;

namespace Matchem.Tests
{
    /// <summary>
    /// The one MatchemGame the game tests share (they run in a test process of their own, see
    /// build-and-test.sh: Mesa's software renderer does not survive several drawing games in one
    /// process). It is started as a player starts it: title, splash, Start on the pad, main menu.
    /// </summary>
    static class RunningGame
    {
        /// <summary>
        /// Created on the first read of Game and never replaced.
        /// </summary>
        static MatchemGame game;

        /// <summary>The screens on top, in the order they came while the game started.</summary>
        public static readonly List<GameState> StartScreens = new List<GameState>();

        public static MatchemGame Game
        {
            get
            {
                if (game == null)
                    Start();
                return game;
            }
        }

        static void Start()
        {
            // A new folder under the temp path on every run, so options and scores saved by
            // earlier runs are never read back.
            StorageDevice.RootFolder = Path.Combine(Path.GetTempPath(), "matchem-tests", Guid.NewGuid().ToString());
            game = new MatchemGame();
            game.IsFixedTimeStep = false;   // one update a frame: a slow frame does not repeat a held button
            // a small back buffer without multisampling: a software renderer draws it quickly
            GraphicsDeviceManager graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            graphics.PreferMultiSampling = false;
            graphics.PreferredBackBufferWidth = 320;
            graphics.PreferredBackBufferHeight = 180;
            game.RunOneFrame();     // Initialize: the systems, the content, the first screens
            // This first Frame records the title intro as the first entry of StartScreens.
            Frame();
            RunUntil(() => Top == game.StateSplashScreen);
            Frame();
            Press(Buttons.Start);
            RunUntil(() => Top == game.StateMainMenu);
        }

        public static GameStateManager States
        {
            get { return (GameStateManager)Game.Services.GetService(typeof(IGameStateManager)); }
        }

        public static GameState Top
        {
            get { return States.Peek(); }
        }

        public static void Frame()
        {
            game.RunOneFrame();
            // Adds only when the top changes, so each stay on a screen gives one entry. This runs
            // on every frame of every test, not only while starting.
            if (StartScreens.LastOrDefault() != Top)
                StartScreens.Add(Top);
        }

        /// <summary>Runs frames until done holds (or fails after max_frames).</summary>
        public static void RunUntil(Func<bool> done, int max_frames = 1200)
        {
            // Done is checked once more after the loop, and a failure names the screen on top.
            for (int i = 0; i < max_frames && !done(); ++i)
                Frame();
            Assert.True(done(), "on top: " + Top);
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; ++i)
                Frame();
        }

        /// <summary>Presses and releases buttons of the controller stand-in together, a frame each.</summary>
        public static void Press(params Buttons[] buttons)
        {
            // Single throws unless exactly one pad component is attached.
            Stubs.VirtualGamePad pad = game.Components.OfType<Stubs.VirtualGamePad>().Single();
            foreach (Buttons button in buttons)
                pad.SetButton(button, true);
            // Each button is held for one frame and released for the next, so every press takes
            // two frames and a screen sees it go down once.
            Frame();
            foreach (Buttons button in buttons)
                pad.SetButton(button, false);
            Frame();
        }

        /// <summary>A screen's own field (or one of its structs'), read as the screen keeps it.</summary>
        public static T Field<T>(object screen, string name)
        {
            // Only fields declared on the object's own type are found; private fields of its base
            // types are not. An unknown name gives a null FieldInfo, and reading it throws.
            return (T)screen.GetType().GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>The sprites a screen's Draw queues for the Renderer.</summary>
        public static List<SpriteNodeContext> DrawnSprites(GameState screen)
        {
            // Only the first viewport of the first target, and only its transparent queue. The
            // count taken before Draw leaves out nodes queued earlier.
            List<RenderNode> queue = Renderer.Instance.RenderTargetInfos[0].ViewportInfos[0].RenderNodeQueues[(int)DrawGroup.Transparent];
            int first = queue.Count;
            screen.Draw(new GameTime());
            return queue.Skip(first).Select(node => node.Context).OfType<SpriteNodeContext>().ToList();
        }

        /// <summary>Starts the stage from the stage selection, as its A button does, and waits for the game.</summary>
        public static void StartStage(int stage)
        {
            ShowOnly(game.StateMainMenuBackground, game.StateStageSelection);
            // The stage must be set before the loading screen starts.
            game.StateGamePlay.CurrentStage = game.StateStageSelection.StageDescriptions[stage];
            // This change is queued rather than immediate, so RunUntil waits for the loading to
            // finish.
            States.ChangeState(game.StateActLoading, false);
            RunUntil(() => Top == game.StateGamePlay);
        }

        /// <summary>Leaves whatever screens are up and shows the given ones, as the game's own changes do.</summary>
        public static void ShowOnly(params GameState[] screens)
        {
            // Pops every state at once. The screens given are then pushed in order, and the last
            // one ends on top.
            States.PopStatesImmediate(States.GetNumStates());
            foreach (GameState screen in screens)
                States.ChangeStateImmediate(screen);
        }
    }
}
