/*
 * Drives the Renderer and the DebugRenderer on the shared TestGame device and checks the pixels
 * they leave in a render target. Sprites and text queued on layers must come out back to front,
 * point lights must be chosen by distance, a fireworks emitter must spread and then retire its
 * particles, and debug lines and spheres must appear where projected. Each test first touches
 * TestGame.Game so the device and the Renderer exist before any texture or target is made. Each
 * test also sets the clear colour or the matrices it needs, because the Renderer is one shared
 * instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenderLib;
using RenderLib.FXSystem;
using Xunit;
using Layer = RenderLib.Node2D.Layer;

namespace Matchem.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// The targets are 64 by 64 pixels, and the pixel at (x, y) is read at index y * W + x.
        /// </summary>
        const int W = 64, H = 64;

        static SpriteFont BlockFont()
        {
            // one glyph, 'X', drawn as an 8x8 white block
            return new SpriteFont(TestGame.Solid(Color.White, 8), new List<Rectangle> { new Rectangle(0, 0, 8, 8) },
                new List<Rectangle> { new Rectangle(0, 0, 8, 8) }, new List<char> { 'X' }, 8, 0,
                new List<Vector3> { new Vector3(0, 8, 0) }, 'X');
        }

        [Fact]
        public void LayersDrawBackToFrontAndLaterSubmissionsOverEarlierOnes()
        {
            TestGame.Game.ToString();
            Renderer renderer = Renderer.Instance;
            renderer.ClearColor = Color.Black;
            Color red = Color.Red, green = Color.Lime, blue = Color.Blue, yellow = Color.Yellow, white = Color.White;

            // the front layer is submitted first, the back one last: the layers still decide
            Rectangle front = new Rectangle(0, 0, 16, 16);
            // Green goes into the transparent group and the others into the opaque one, yet green
            // must still come out over the middle layer.
            renderer.DrawSprite(Layer.Foreground, ref front, TestGame.Solid(green), ref green, DrawGroup.Transparent);
            Rectangle middle = new Rectangle(0, 0, 32, 32);
            renderer.DrawSprite(Layer.Middle, ref middle, TestGame.Solid(blue), ref blue, DrawGroup.Opaque);
            Rectangle later = new Rectangle(24, 24, 16, 16);
            renderer.DrawSprite(Layer.Middle, ref later, TestGame.Solid(yellow), ref yellow, DrawGroup.Opaque);
            Rectangle back = new Rectangle(0, 0, W, H);
            // The background covers the whole target, so any pixel not covered by another sprite
            // or the text shows red.
            renderer.DrawSprite(Layer.Background, ref back, TestGame.Solid(red), ref red, DrawGroup.Opaque);
            // The 8 by 8 glyph drawn at (48, 0) covers x 48 to 55 and y 0 to 7, so the pixel at
            // (52, 4) lies inside it.
            Vector2 textAt = new Vector2(48, 0);
            renderer.DrawText(Layer.Background, ref textAt, BlockFont(), ref white, "X");

            // (4, 4) lies in the front, middle and back sprites; (20, 20) in the middle and back
            // only; (28, 28) in both middle sprites; (60, 60) in the background alone.
            Color[] pixels = TestGame.RenderToPixels(W, H);
            Assert.Equal(Color.Lime, pixels[4 * W + 4]);        // front over middle
            Assert.Equal(Color.Blue, pixels[20 * W + 20]);      // middle over back
            Assert.Equal(Color.Yellow, pixels[28 * W + 28]);    // later over earlier, same layer
            Assert.Equal(Color.White, pixels[4 * W + 52]);      // text over the sprite submitted before it
            Assert.Equal(Color.Red, pixels[60 * W + 60]);

            // both queues were flushed: the next frame is empty
            Assert.Equal(Color.Black, TestGame.RenderToPixels(W, H)[4 * W + 4]);
        }

        [Fact]
        public void TheDirectionalAndTheThreeNearestPointLightsAreChosen()
        {
            TestGame.Game.ToString();
            Renderer renderer = Renderer.Instance;
            Vector4 param = Vector4.Zero;
            Color sun = Color.Orange;
            // The point lights sit at these distances along x from the origin. The three nearest
            // are at 1, 2 and 5, and they must come back in that order, nearest first.
            float[] distances = { 9, 2, 7, 1, 5 };
            for (int i = 0; i < distances.Length; ++i)
            {
                BoundingSphere sphere = new BoundingSphere(new Vector3(distances[i], 0, 0), 1);
                Color colour = new Color(i * 50, 0, 0);
                renderer.SubmitLightNode(LightType.Point, ref sphere, ref colour, ref param);
            }
            // The directional light is submitted last but must still land in slot 0.
            BoundingSphere sunSphere = new BoundingSphere(new Vector3(0, 100, 0), 0);
            renderer.SubmitLightNode(LightType.Directional, ref sunSphere, ref sun, ref param);

            LightingInfo lighting = new LightingInfo();
            Vector3 at = Vector3.Zero;
            renderer.FindOneDirectionalAndThreePointLights(lighting, ref at);
            TestGame.RenderToPixels(4, 4);   // flushes the light queue

            // Slot 0 holds the directional light's position and colour, and slots 1 to 3 hold the
            // chosen point lights.
            Assert.Equal(new Vector3(0, 100, 0), lighting.Positions[0]);
            Assert.Equal(sun.ToVector3(), lighting.Colours[0]);
            Assert.Equal(new[] { 1f, 2f, 5f }, new[] { lighting.Positions[1].X, lighting.Positions[2].X, lighting.Positions[3].X });
        }

        [Fact]
        public void AFireworksEmitterSpawnsAgesAndRetiresItsParticles()
        {
            TestGame.Game.ToString();
            Renderer renderer = Renderer.Instance;
            renderer.ClearColor = Color.Black;
            renderer.ViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            // The view is 512 world units wide on a 64 pixel target, so one pixel spans eight
            // world units.
            renderer.ProjectionMatrix = Matrix.CreateOrthographic(W * 8, H * 8, -100, 100);
            Effect effect = new BasicEffect(TestGame.Device);
            Texture2D sprite = TestGame.Solid(Color.White);
            FXEmitter emitter = new FXEmitter(FXType.Spray, ref effect, ref sprite);
            Assert.False(emitter.AreParticlesActive());

            Vector3 at = Vector3.Zero;
            // 200 particles start at the origin.
            emitter.AddParticles(200, ref at);
            Assert.True(emitter.AreParticlesActive());

            // A 0.3 second update moves the particles out. Render then queues them, and the next
            // RenderToPixels draws them.
            emitter.Update(new GameTime(TimeSpan.FromSeconds(0.3), TimeSpan.FromSeconds(0.3)));
            emitter.Render();
            Color[] pixels = TestGame.RenderToPixels(W, H);
            Assert.Contains(pixels, p => p != Color.Black);

            // seen from above, the burst spreads forward and back too, not only sideways
            renderer.ViewMatrix = Matrix.CreateLookAt(new Vector3(0, 10, 0), Vector3.Zero, Vector3.Forward);
            emitter.Render();
            pixels = TestGame.RenderToPixels(W, H);
            // The segment covers rows 0 to 23. With forward as up, those rows show -z, and row 24
            // is 8 pixels, or 64 world units, from the centre row, so a lit pixel there is a
            // particle that moved more than 64 units along -z.
            Assert.Contains(new ArraySegment<Color>(pixels, 0, (H / 2 - 8) * W), p => p != Color.Black);

            // A further 2 seconds must retire every particle.
            emitter.Update(new GameTime(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2)));
            Assert.False(emitter.AreParticlesActive());
        }

        [Fact]
        public void DebugRendererDrawsALine()
        {
            TestGame.Game.ToString();
            Renderer renderer = Renderer.Instance;
            renderer.ViewMatrix = Matrix.Identity;
            // With identity matrices, world coordinates go straight to clip space, so the line
            // from x -1 to 1 at y 0 crosses the whole target through its middle rows.
            renderer.ProjectionMatrix = Matrix.Identity;
            DebugRenderer.Create();
            DebugRenderer.Instance.Init();

            // The test sets its own target and calls DebugDraw directly, so Renderer.Draw is not
            // run here.
            RenderTarget2D target = new RenderTarget2D(TestGame.Device, W, H, false, SurfaceFormat.Color, DepthFormat.Depth24);
            TestGame.Device.SetRenderTarget(target);
            TestGame.Device.Clear(Color.Black);
            DebugRenderer.Instance.DebugAddToLineList(new Vector3(-1, 0, 0), new Vector3(1, 0, 0), Color.White);
            // This line runs from (0, 4) to (W, 4), so row 4 must hold lime pixels.
            DebugRenderer.Instance.DebugDraw2DLine(new Vector2(0, 4), new Vector2(W, 4), 2, Color.Lime, 0);
            DebugRenderer.Instance.DebugDraw();
            TestGame.Device.SetRenderTarget(null);

            Color[] pixels = new Color[W * H];
            target.GetData(pixels);
            // The segment starts at row 31 and covers rows 31 and 32, the two rows on either side
            // of where y 0 lands.
            Assert.Contains(new ArraySegment<Color>(pixels, H / 2 * W - W, 2 * W), p => p != Color.Black);   // the 3D line
            Assert.Contains(new ArraySegment<Color>(pixels, 4 * W, W), p => p == Color.Lime);                 // the 2D line
        }

        [Fact]
        public void DebugRendererDrawsEachSphereWithItsOwnResolutionAndReleasesItsBuffers()
        {
            TestGame.Game.ToString();
            Renderer renderer = Renderer.Instance;
            renderer.ViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            // A 2.5 unit wide view puts the unit sphere at the centre with a radius of about 64 /
            // 2.5 = 25.6 pixels.
            renderer.ProjectionMatrix = Matrix.CreateOrthographic(2.5f, 2.5f, -100, 100);
            DebugRenderer.Create();
            DebugRenderer.Instance.Init();

            RenderTarget2D target = new RenderTarget2D(TestGame.Device, W, H, false, SurfaceFormat.Color, DepthFormat.Depth24);
            TestGame.Device.SetRenderTarget(target);
            TestGame.Device.Clear(Color.Black);
            // 16 steps of 2 pi / 16 add up to a little more than 2 pi; the smaller sphere comes last
            BoundingSphere sphere = new BoundingSphere(Vector3.Zero, 1), far = new BoundingSphere(new Vector3(100, 0, 0), 1);
            DebugRenderer.Instance.DebugDrawBS(ref sphere, 16);
            // The far sphere at x 100 is outside the view; it is drawn with 4 steps against the
            // first sphere's 16.
            DebugRenderer.Instance.DebugDrawBS(ref far, 4);
            // The list is copied before DebugDraw, so the test keeps references to the buffers
            // built for these two spheres.
            List<VertexBuffer> buffers = new List<VertexBuffer>(RunningGame.Field<List<VertexBuffer>>(DebugRenderer.Instance, "mBSVertexBufferList"));
            DebugRenderer.Instance.DebugDraw();
            TestGame.Device.SetRenderTarget(null);

            Color[] pixels = new Color[W * H];
            target.GetData(pixels);
            // seen from the front the rings are a circle and its two axes: the upright one is drawn,
            // and nothing lies between the axes and the circle
            Assert.Contains(new ArraySegment<Color>(pixels, H / 4 * W + W / 2 - 3, 7), p => p != Color.Black);
            // Rows 17 to 27 and columns 36 to 46 lie inside the circle and away from both axes. At
            // row 17 (dy 15) the circle is at x 32 + √(25.6² − 15²) ≈ 52.7, so column 46 is inside
            // it, and the upright axis at x 32 is 4 pixels left of column 36.
            for (int y = H / 2 - 15; y < H / 2 - 4; ++y)
                Assert.All(new ArraySegment<Color>(pixels, y * W + W / 2 + 4, 11), p => Assert.Equal(Color.Black, p));
            // Every buffer built for the two spheres must be disposed once DebugDraw has run.
            Assert.All(buffers, buffer => Assert.True(buffer.IsDisposed));
        }
    }
}
