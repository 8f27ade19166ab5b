/*
 * Simulates and draws a fireworks-style particle burst on the CPU. AddParticles writes new
 * particles at the free end of a fixed ring, and Update advances the clock and retires expired
 * particles from the other end. SubmitDrawNode queues a transparent render node whose callback,
 * Draw, rebuilds one camera-facing quad per live particle and draws them all with one indexed call
 * per effect pass. Position, size, rotation and alpha are computed from each particle's birth
 * time, velocity and random bytes, so no particle state is stepped per frame. InitializeSettings
 * fixes the settings and reallocates the buffers, which empties the ring.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib.FXSystem
{
    /// <summary>
    /// The kinds of effect system; only Spray has drawing code in this file.
    /// </summary>
    public enum FXType
    {
        Spray,
        Light,
        Mesh,
        Ring,
        Streamer
    }

    /// <summary>
    /// A burst of particles: each is born where it is added with a random velocity, ages,
    /// grows and fades under gravity, and retires once its Duration is over. Particles live in
    /// a ring of ParticleVertex records; each is drawn as a camera-facing textured quad.
    /// </summary>
    public sealed class FXSpray : FXSystem
    {
        private Effect Effect;
        private Texture2D Texture;
        private ParticleVertex[] Particles;
        /// <summary>
        /// The live particles are the slots from FirstActive up to but not including FirstFree,
        /// wrapping at the array's end. Equal indices mean empty, and one slot always stays unused
        /// so that full and empty differ, which lets 600 slots hold at most 599 particles.
        /// </summary>
        private int FirstActive;
        private int FirstFree;
        /// <summary>
        /// Seconds summed by Update; each new particle stores it in W as its birth time.
        /// </summary>
        private float CurrentTime;
        private BlendState BlendState;
        private VertexPositionColorTexture[] Quads;
        private short[] Indices;
        private readonly RenderCallBack DrawCallBack;

        public FXSpray(ref Effect effect, ref Texture2D texture)
        {
            Effect = effect;
            Texture = texture;
            // Made once, so each SubmitDrawNode reuses the same delegate instance.
            DrawCallBack = Draw;
            InitializeSettings(new FXSettings());
        }

        /// <summary>
        /// Overwrites the motion and size fields of the passed settings; its colours and blend
        /// factors are kept as given.
        /// </summary>
        public override void InitializeSettings(FXSettings settings)
        {
            // fireworks: fast in every direction, slowing, falling and fading
            settings.MaxParticles = 600;
            settings.Duration = TimeSpan.FromSeconds(1.5);
            settings.DurationRandomness = 1;
            settings.MinHorizontalVelocity = 100;
            settings.MaxHorizontalVelocity = 300;
            settings.MinVerticalVelocity = -100;
            settings.MaxVerticalVelocity = 200;
            settings.Gravity = new Vector3(0, -300, 0);
            settings.EndVelocity = 0.2f;
            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;
            settings.MinStartSize = 16;
            settings.MaxStartSize = 32;
            settings.MinEndSize = 48;
            settings.MaxEndSize = 96;
            FxSettings = settings;

            BlendState = new BlendState();
            BlendState.ColorSourceBlend = BlendState.AlphaSourceBlend = settings.SourceBlend;
            BlendState.ColorDestinationBlend = BlendState.AlphaDestinationBlend = settings.DestinationBlend;

            // The buffers use four vertices and six short indices per slot, so MaxParticles can be
            // at most 8191 before a vertex index passes short.MaxValue (4 × 8191 + 3 = 32767).
            Particles = new ParticleVertex[settings.MaxParticles];
            Quads = new VertexPositionColorTexture[settings.MaxParticles * 4];
            Indices = new short[settings.MaxParticles * 6];
            // Texture coordinates and indices never change, so they are written once here and Draw
            // only rewrites positions and colours; each quad is the triangles (0,1,2) and (0,2,3)
            // of its four corners.
            for (int i = 0; i < settings.MaxParticles; ++i)
            {
                Quads[i * 4 + 0].TextureCoordinate = new Vector2(0, 0);
                Quads[i * 4 + 1].TextureCoordinate = new Vector2(1, 0);
                Quads[i * 4 + 2].TextureCoordinate = new Vector2(1, 1);
                Quads[i * 4 + 3].TextureCoordinate = new Vector2(0, 1);
                Indices[i * 6 + 0] = (short)(i * 4 + 0);
                Indices[i * 6 + 1] = (short)(i * 4 + 1);
                Indices[i * 6 + 2] = (short)(i * 4 + 2);
                Indices[i * 6 + 3] = (short)(i * 4 + 0);
                Indices[i * 6 + 4] = (short)(i * 4 + 2);
                Indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
            // The new arrays hold no particles, so the ring is emptied to match.
            RemoveAllParticles();
        }

        public override void AddParticles(int num_particles, ref Vector3 position)
        {
            for (int n = 0; n < num_particles; ++n)
            {
                // With 600 slots, a FirstFree of 599 gives next 0; if FirstActive is 0 the ring is
                // full and the rest of this call's particles are dropped.
                int next = (FirstFree + 1) % Particles.Length;
                if (next == FirstActive)
                    return;     // full: the burst is cut short

                // With the default settings this gives a speed of 100–300 in a random direction on
                // the XZ plane, plus a vertical part of −100 to 200.
                float horizontal = MathHelper.Lerp(FxSettings.MinHorizontalVelocity, FxSettings.MaxHorizontalVelocity, (float)Random.NextDouble());
                float angle = (float)(Random.NextDouble() * MathHelper.TwoPi);
                Vector3 velocity = new Vector3((float)Math.Cos(angle) * horizontal, 0, (float)Math.Sin(angle) * horizontal);
                velocity.Y += MathHelper.Lerp(FxSettings.MinVerticalVelocity, FxSettings.MaxVerticalVelocity, (float)Random.NextDouble());

                Particles[FirstFree].PositionAndTime = new Vector4(position, CurrentTime);
                Particles[FirstFree].Velocity = velocity;
                // Four random bytes per particle: Draw reads X to vary the lifetime, Y for the
                // size and W for the spin speed.
                Particles[FirstFree].Random = new Color((byte)Random.Next(256), (byte)Random.Next(256), (byte)Random.Next(256), (byte)Random.Next(256));
                Particles[FirstFree].Color = Color.Lerp(FxSettings.MinColor, FxSettings.MaxColor, (float)Random.NextDouble());
                FirstFree = next;
            }
        }

        public override void Update(GameTime game_time)
        {
            CurrentTime += (float)game_time.ElapsedGameTime.TotalSeconds;

            // particles are born in order, so the oldest retire from the front of the ring
            float duration = (float)FxSettings.Duration.TotalSeconds;
            // Only the full Duration retires a particle; a particle whose randomised lifetime is
            // shorter stays in the ring but is skipped by Draw.
            while (FirstActive != FirstFree && CurrentTime - Particles[FirstActive].PositionAndTime.W >= duration)
                FirstActive = (FirstActive + 1) % Particles.Length;
        }

        public override void SubmitDrawNode()
        {
            if (AreParticlesActive())
            {
                Matrix world = Matrix.Identity;
                // Draw is handed to the Renderer as this node's callback, in the transparent
                // group.
                Renderer.Instance.DrawModel(0, null, DrawGroup.Transparent, 0, DrawCallBack, ref world);
            }
        }

        public override void RemoveAllParticles()
        {
            // Putting both indices on the same slot empties the ring without clearing the records.
            FirstActive = FirstFree = 0;
        }

        public override bool AreParticlesActive()
        {
            return FirstActive != FirstFree;
        }

        private void Draw(RenderNode node)
        {
            Renderer renderer = Renderer.Instance;
            // The inverse view matrix is the camera's world transform, so its Right and Up are the
            // screen axes in world space, and quads built on them face the camera.
            Matrix camera = Matrix.Invert(renderer.ViewMatrix);
            Vector3 right = camera.Right;
            Vector3 up = camera.Up;
            float duration = (float)FxSettings.Duration.TotalSeconds;

            int quads = 0;
            for (int i = FirstActive; i != FirstFree; i = (i + 1) % Particles.Length)
            {
                ParticleVertex p = Particles[i];
                Vector4 random = p.Random.ToVector4();
                float age = CurrentTime - p.PositionAndTime.W;
                // When random.X is 1 and DurationRandomness is 1, ageing runs twice as fast, so a
                // particle's visible life ranges from 0.75 to 1.5 s with the default 1.5 s
                // Duration.
                float normalized_age = age * (1 + random.X * FxSettings.DurationRandomness) / duration;
                if (normalized_age >= 1)
                    continue;

                // travelled distance with the speed eased from its start to EndVelocity times it
                float start_speed = p.Velocity.Length();
                // Integrates a speed that falls linearly from start_speed to start_speed ×
                // EndVelocity over the lifetime: with start 200, EndVelocity 0.2 and
                // normalized_age 1 this gives (200 − 80) × 1.5 = 180 units.
                float travelled = (start_speed * normalized_age + start_speed * (FxSettings.EndVelocity - 1) * normalized_age * normalized_age / 2) * duration;
                Vector3 position = new Vector3(p.PositionAndTime.X, p.PositionAndTime.Y, p.PositionAndTime.Z);
                if (start_speed > 0)
                    position += p.Velocity / start_speed * travelled;
                // Gravity is scaled by age × normalized_age, so the drop grows faster than
                // linearly with age.
                position += FxSettings.Gravity * age * normalized_age;

                // Interpolates from a start size to an end size, both picked by the same random.Y,
                // and halves the result because axis_x and axis_y are half-extents: random.Y 0.5
                // gives sizes from 24 to 72, so 48 at half life and a half-extent of 24.
                float size = MathHelper.Lerp(MathHelper.Lerp(FxSettings.MinStartSize, FxSettings.MaxStartSize, random.Y),
                                             MathHelper.Lerp(FxSettings.MinEndSize, FxSettings.MaxEndSize, random.Y), normalized_age) / 2;
                // The angle in radians is a spin speed of −2 to 2 per second times age; the two
                // axes are the camera's right and up vectors turned by that angle.
                float rotation = MathHelper.Lerp(FxSettings.MinRotateSpeed, FxSettings.MaxRotateSpeed, random.W) * age;
                Vector3 axis_x = (right * (float)Math.Cos(rotation) + up * (float)Math.Sin(rotation)) * size;
                Vector3 axis_y = (up * (float)Math.Cos(rotation) - right * (float)Math.Sin(rotation)) * size;

                // fade in quickly, then out slowly
                Color color = p.Color;
                // n(1−n)² peaks at n = 1/3 with 4/27, and times 6.7 that is about 0.99, so alpha
                // rises almost to full by a third of the life and falls to 0 at its end.
                color.A = (byte)(p.Color.A * MathHelper.Clamp(normalized_age * (1 - normalized_age) * (1 - normalized_age) * 6.7f, 0, 1));

                // Quads are packed from slot 0 in the order they are drawn, so skipped particles
                // leave no gaps and only the first quads × 4 vertices are sent.
                int v = quads * 4;
                Quads[v + 0].Position = position - axis_x + axis_y;
                Quads[v + 1].Position = position + axis_x + axis_y;
                Quads[v + 2].Position = position + axis_x - axis_y;
                Quads[v + 3].Position = position - axis_x - axis_y;
                Quads[v + 0].Color = Quads[v + 1].Color = Quads[v + 2].Color = Quads[v + 3].Color = color;
                ++quads;
            }

            // When no particle is visible, the effect and device states are left untouched.
            if (quads == 0)
                return;

            // The effect passed to the constructor has to be a BasicEffect, or this cast throws.
            BasicEffect effect = (BasicEffect)Effect;
            effect.World = Matrix.Identity;
            effect.View = renderer.ViewMatrix;
            effect.Projection = renderer.ProjectionMatrix;
            effect.Texture = Texture;
            effect.TextureEnabled = Texture != null;
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;

            GraphicsDevice device = renderer.GraphicsDevice;
            device.BlendState = BlendState;
            // Particles are not depth-tested and do not write depth, and CullNone keeps every quad
            // visible whatever its winding.
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws quads × 2 triangles from the shared index list, whose first entries cover
                // exactly the packed quads.
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Quads, 0, quads * 4, Indices, 0, quads * 2);
            }
        }
    }
}
