// Stand-in for the Xbox 360 avatar system (Microsoft.Xna.Framework.GamerServices avatar types),
// which MonoGame does not have. An avatar description is its bytes; the avatar renderer is not
// rebuilt: it draws each avatar as one flat box in a colour taken from its description.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class AvatarDescription
    {
        static readonly Random random = new Random();

        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        public byte[] Description { get; private set; }

        /// <summary>Between 1.5 and 1.9 units tall, as the description says.</summary>
        public float Height
        {
            get { return 1.5f + Description[0] / 255f * 0.4f; }
        }

        internal Color Colour
        {
            get { return new Color(Description[1], Description[2], Description[3]); }
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[1021];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    public enum AvatarAnimationPreset
    {
        Stand1,
        Wave,
        Celebrate,
        Clap
    }

    public struct AvatarExpression
    {
    }

    /// <summary>An animation is its clock: the bones keep the bind pose.</summary>
    public sealed class AvatarAnimation
    {
        static readonly ReadOnlyCollection<Matrix> bindPose = new ReadOnlyCollection<Matrix>(Bind());

        static Matrix[] Bind()
        {
            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < bones.Length; ++i)
                bones[i] = Matrix.Identity;
            return bones;
        }

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            Length = preset == AvatarAnimationPreset.Stand1 ? TimeSpan.FromSeconds(4) : TimeSpan.FromSeconds(2);
        }

        public TimeSpan Length { get; private set; }
        public TimeSpan CurrentPosition { get; set; }
        public AvatarExpression Expression { get { return new AvatarExpression(); } }
        public ReadOnlyCollection<Matrix> BoneTransforms { get { return bindPose; } }

        public void Update(TimeSpan elapsed_animation_time, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsed_animation_time;
            if (loop)
                position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
            else if (position > Length)
                position = Length;
            CurrentPosition = position;
        }
    }

    public sealed class AvatarRenderer
    {
        public const int BoneCount = 71;

        readonly AvatarDescription description;
        static BasicEffect effect;      // one for all avatars: renderers come and go with each game

        public AvatarRenderer(AvatarDescription avatar_description)
        {
            description = avatar_description;
        }

        public bool IsLoaded { get { return true; } }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        /// <summary>Draws the avatar as a box, 0.6 wide and its height tall, standing on its origin.</summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            GraphicsDevice device = GamerServicesComponent.Game.GraphicsDevice;
            if (effect == null || effect.GraphicsDevice != device)
                effect = new BasicEffect(device);

            float w = 0.3f, h = description.Height;
            Color c = description.Colour;
            VertexPositionColor[] v = new VertexPositionColor[8];
            for (int i = 0; i < 8; ++i)
                v[i] = new VertexPositionColor(new Vector3((i & 1) == 0 ? -w : w, (i & 2) == 0 ? 0 : h, (i & 4) == 0 ? -w : w), c);
            short[] faces = { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };

            effect.World = World;
            effect.View = View;
            effect.Projection = Projection;
            effect.VertexColorEnabled = true;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, v, 0, 8, faces, 0, 12);
            }
        }
    }

    /// <summary>
    /// The game component that gamer services run under; it hands the avatar renderer the game's
    /// graphics device.
    /// </summary>
    public sealed class GamerServicesComponent : GameComponent
    {
        internal static Game Game { get; private set; }

        public GamerServicesComponent(Game game)
            : base(game)
        {
            Game = game;
        }
    }
}
