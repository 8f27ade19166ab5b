/*
 * Defines the per-particle vertex layout: a start position packed with the creation time, a
 * velocity and two colors, plus a VertexElement table that gives each field's byte offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib.FXSystem
{
    struct ParticleVertex
    {
        /// <summary>
        /// Stores the starting position and the time (in seconds) at which this
        /// particle was created.
        /// </summary>
        public Vector4 PositionAndTime;

        public Vector3 Velocity;

        public Color Random;

        public Color Color;


        /// <summary>
        /// 36 = 16 for the Vector4, 12 for the Vector3 and 4 for each color, which matches the
        /// offsets in VertexElements.
        /// </summary>
        public const int SizeInBytes = 36;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement( 0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal,   0),
            new VertexElement(28, VertexElementFormat.Color,   VertexElementUsage.Color,    0),
            new VertexElement(32, VertexElementFormat.Color,   VertexElementUsage.Color,    1),
        };
    }
}
