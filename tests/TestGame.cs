using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenderLib;
using Xunit;

// one thread runs every test: a GL context belongs to the thread that made it
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace Matchem.Tests
{
    /// <summary>
    /// One game window with a GraphicsDevice and the Renderer on it, shared by the tests that draw
    /// (run them under Xvfb).
    /// </summary>
    static class TestGame
    {
        /// <summary>
        /// Created on first use and kept for the whole run.
        /// </summary>
        static Game game;
        static readonly System.Collections.Generic.List<Game> spares = new System.Collections.Generic.List<Game>();
        static Stubs.VirtualGamePad pad;

        /// <summary>The controller stand-in, attached before the game's first frame so GamePad sees it.</summary>
        public static Stubs.VirtualGamePad Pad
        {
            // Reading Game first ensures the pad has been created.
            get { Game.ToString(); return pad; }
        }

        public static Game Game
        {
            get
            {
                if (game == null)
                {
                    game = new Game();
                    Renderer.Create(game);
                    pad = new Stubs.VirtualGamePad(game);
                    // The first frame creates the GraphicsDevice, so Renderer.Init must come after
                    // it.
                    game.RunOneFrame();
                    Renderer.Instance.Init(1, game.GraphicsDevice);
                    Renderer.Instance.ClearColor = Color.Black;
                }
                return game;
            }
        }

        public static GraphicsDevice Device
        {
            get { return Game.GraphicsDevice; }
        }

        /// <summary>
        /// A game for a test's own services. It is kept for the whole run: a finalized Game would shut
        /// SDL down under the others.
        /// </summary>
        public static Game Spare()
        {
            Game spare = new Game();
            spares.Add(spare);
            return spare;
        }

        /// <summary>
        /// A square of size by size pixels, all of one colour; 2 by 2 unless a size is given.
        /// </summary>
        public static Texture2D Solid(Color color, int size = 2)
        {
            Texture2D texture = new Texture2D(Device, size, size);
            Color[] pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; ++i)
                pixels[i] = color;
            texture.SetData(pixels);
            return texture;
        }

        /// <summary>Runs the Renderer's Draw into a fresh target and reads its pixels back.</summary>
        public static Color[] RenderToPixels(int width, int height)
        {
            // A fresh target with a depth buffer for each call, disposed after reading, so
            // repeated calls do not pile up targets.
            RenderTarget2D target = new RenderTarget2D(Device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24);
            Device.SetRenderTarget(target);
            // Drawing also empties the Renderer's queues, so the next call starts from nothing.
            Renderer.Instance.Draw();
            Device.SetRenderTarget(null);
            Color[] pixels = new Color[width * height];
            target.GetData(pixels);
            target.Dispose();
            return pixels;
        }
    }
}
