/*
 * Defines what a render queue holds: a RenderNode carries its type, a sort key, a context with the
 * data to draw and a callback that draws it. The two comparison methods order nodes by SortKey,
 * ascending or descending, and the 2D callbacks draw sprite and text contexts through the
 * SpriteBatch stored in each context. The file also holds the light records, the per-object light
 * arrays, and a collection of effect parameter infos keyed by semantic name and read through a
 * frozen snapshot.
 */
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib
{
    /// <summary>
    /// The render queues: opaque nodes are drawn first, front to back, writing depth;
    /// transparent ones after, back to front.
    /// </summary>
    public enum DrawGroup
    {
        Opaque,
        Transparent
    }

    public static class DrawGroupHelper
    {
        /// <summary>
        /// Matches the number of DrawGroup members and has to change when they do.
        /// </summary>
        public const int Count = 2;
    }

    public enum RenderNodeType
    {
        Model,
        Sprite,
        Text
    }

    public delegate void RenderCallBack(RenderNode node);

    public sealed class RenderNode
    {
        public RenderNodeType Type;
        /// <summary>
        /// Compared as a plain int: SortFrontToBack orders the keys 3, 1, 2 as 1, 2, 3, and
        /// SortBackToFront orders them as 3, 2, 1.
        /// </summary>
        public int SortKey;
        public RenderContext Context;
        /// <summary>
        /// Called with the node itself, so the callback reaches its data through Context.
        /// </summary>
        public RenderCallBack RenderCallBack;

        public static int SortFrontToBack(RenderNode a, RenderNode b)
        {
            return a.SortKey.CompareTo(b.SortKey);
        }

        public static int SortBackToFront(RenderNode a, RenderNode b)
        {
            return b.SortKey.CompareTo(a.SortKey);
        }
    }

    public abstract class RenderContext
    {
        /// <summary>
        /// Each Clear below drops only the asset references (the model, the sprite, or the font and
        /// text); the other fields keep their values until they are next overwritten.
        /// </summary>
        public abstract void Clear();
    }

    public sealed class ModelNodeContext : RenderContext
    {
        public Model Model;
        public int Hash;
        public Matrix World;

        public override void Clear()
        {
            Model = null;
        }
    }

    public sealed class SpriteNodeContext : RenderContext
    {
        public SpriteBatch SpriteBatch;
        public Rectangle DestRect;
        public Rectangle? SourceRect;
        public Texture2D Sprite;
        public Color Color;
        public float Depth;
        public float Rotation;
        public Vector2 Origin;
        public SpriteEffects Effect;

        public override void Clear()
        {
            Sprite = null;
        }
    }

    public sealed class TextNodeContext : RenderContext
    {
        public SpriteBatch SpriteBatch;
        public Vector2 Position;
        public SpriteFont Font;
        public Color Color;
        public string Text;
        public float Scale;
        public float Rotation;
        public Vector2 RotationOrigin;
        public float Depth;

        public override void Clear()
        {
            Font = null;
            Text = null;
        }
    }

    /// <summary>
    /// Draws the 2D nodes through the SpriteBatch the Renderer has begun.
    /// </summary>
    public static class RenderNode2DCallbacks
    {
        public static void RenderSpriteCallback(RenderNode node)
        {
            SpriteNodeContext c = (SpriteNodeContext)node.Context;
            // The cast requires a SpriteNodeContext; any other context throws
            // InvalidCastException, and the same holds for TextNodeContext below.
            c.SpriteBatch.Draw(c.Sprite, c.DestRect, c.SourceRect, c.Color, c.Rotation, c.Origin, c.Effect, c.Depth);
        }

        public static void RenderTextCallback(RenderNode node)
        {
            TextNodeContext c = (TextNodeContext)node.Context;
            c.SpriteBatch.DrawString(c.Font, c.Text, c.Position, c.Color, c.Rotation, c.RotationOrigin, c.Scale, SpriteEffects.None, c.Depth);
        }
    }

    public enum LightType
    {
        Directional,
        Point
    }

    public struct LightNode
    {
        public LightType Type;
        public BoundingSphere BoundingSphere;
        public Vector3 Colour;
        public Vector4 Param;
    }

    /// <summary>
    /// The lights an object is lit by: the directional light first, then the three nearest point lights.
    /// </summary>
    public sealed class LightingInfo
    {
        /// <summary>
        /// Each array has four slots, filled in the order the summary gives.
        /// </summary>
        public Vector3[] Positions = new Vector3[4];
        public Vector3[] Colours = new Vector3[4];
        public Vector4[] Params = new Vector4[4];
    }

    internal sealed class EffectParameterInfoCollection
    {
        readonly Dictionary<string, EffectParameterInfo> infos;
        EffectParameterInfo[] frozen = new EffectParameterInfo[0];

        public EffectParameterInfoCollection(int capacity)
        {
            infos = new Dictionary<string, EffectParameterInfo>(capacity);
        }

        public EffectParameterInfo this[string semantic]
        {
            // Setting an existing semantic replaces its info; the indexer has no getter.
            set { infos[semantic] = value; }
        }

        public void Freeze()
        {
            // Copies the current values into an array, so infos set after this are not enumerated
            // until Freeze runs again.
            frozen = new List<EffectParameterInfo>(infos.Values).ToArray();
        }

        public IEnumerator Enumerator
        {
            // Before any Freeze this enumerates the empty array and yields nothing.
            get { return frozen.GetEnumerator(); }
        }
    }
}
