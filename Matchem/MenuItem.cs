/*
 * A menu entry that draws one text sprite in a row below a shared top-centre point. It pulses in
 * size while not focused, flashes between red and white once focused, and shows animated blue
 * flames on both sides while selected. Initialize must run after the constructor and after
 * BlueFlameAnimation.Create, because it reads a flame sprite's size to place the flames. Update
 * changes the destination rectangle and tint state, and Render draws from them. ResetFlash and
 * ResetScale return the item to its resting size and position. AdjustPosition's offset is kept so
 * that later recentring includes it.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AssetLib;

using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using ControllerLib;
using ComponentLib;
using SystemLib;
using Matchem.Helper;

#endregion

namespace Matchem
{
    /// <summary>
    /// This class defines an item for a selectable menu.  We should be able to pull together 
    /// multiple items to create a selectable menu to enter virtually any screen in the game.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Static, so every item shares one spacing and top centre, read from settings when the
        /// type is first used.
        /// </summary>
        public static float VerticalSpacing = Matchem.Settings.MainMenuScreen.MenuItemVerticalSpacing;
        public static Vector2 TopCenter = Matchem.Settings.MainMenuScreen.TopMenuItemPositionCenter;

        private Texture2D Sprite;
        private Texture2D FlameSprite;

        internal GameState Target;

        private Vector2 FlamePosLeft;
        private Vector2 FlamePosRight;

        private Rectangle DestRect;
        private Node2D.Layer LayerToDraw;

        private int MenuIndex;
        private int Width;
        private int Height;
        private Vector2 ExternalAdjustment;
        private float ElapsedTime;

        /// <summary>
        /// GrowText picks whether Update widens or narrows the rectangle. The multipliers scale the
        /// per-frame pixel change on each axis.
        /// </summary>
        private bool GrowText = true;
        private float fScaleXMultiplier = 2.0f;
        private float fScaleYMultiplier = .75f;

        public bool OverrideFlames { get; set; }
        /// <summary>
        /// TintSwapTime is a threshold on ElapsedTime that moves forward 0.05 s at each swap, so
        /// the tint alternates every 0.05 s while focused.
        /// </summary>
        private bool TintTrigger = true;
        private float TintSwapTime = .05f;

        private Color NoTint = Color.White;
        private Color SelectColor = Color.Red;

        public bool Selected { get; set; }
        public float ScaleXMultiplier { set { fScaleXMultiplier = value; } }
        public float ScaleYMultiplier { set { fScaleYMultiplier = value; } }

        public bool Focused { get; set; }

        float XScaleFactor;
        float YScaleFactor;

        public MenuItem(Texture2D _Sprite, Node2D.Layer _layer, GameState _Target)
        {
            Sprite = _Sprite;
            LayerToDraw = _layer;
            Target = _Target;
            ExternalAdjustment = Vector2.Zero;

        }
        public void Initialize(int _MenuIndex)
        {
            MenuIndex = _MenuIndex;
            FlameSprite = BlueFlameAnimation.Instance.UpdateAndGetSprite();
            // Items draw at 70% of the texture size. A 200x60 texture gives a 140x42 item.
            Width = (int)(Sprite.Width * .7f);
            Height = (int)(Sprite.Height * .7f);
            // The row centre sits MenuIndex*(VerticalSpacing+Height) below TopCenter. With index
            // 1, spacing 10 and height 42, the centre is 52 px below and the top edge 31 px below.
            DestRect = new Rectangle((int)(TopCenter.X - (Width / 2)), (int)(TopCenter.Y + (MenuIndex * (VerticalSpacing + Height)) - Height / 2), Width, Height);
            // Each flame is centred vertically on the item, then moved by the configured offset.
            FlamePosLeft.Y = DestRect.Y + Height / 2 - FlameSprite.Height / 2 + Settings.Global.flameYOffset;
            // The left flame's right edge meets the item's left edge before the offset. The right
            // flame mirrors this by subtracting the same offset from the item's right edge.
            FlamePosLeft.X = DestRect.X - FlameSprite.Width + Settings.Global.flameXOffset;

            FlamePosRight = FlamePosLeft;
            FlamePosRight.X = DestRect.X + Width - Settings.Global.flameXOffset;
            OverrideFlames = false;
        }

        public void Update(GameTime gameTime)
        {
            if (Focused)
            {
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The return allows at most one tint swap per call.
                if (ElapsedTime > TintSwapTime)
                {
                    TintTrigger = TintTrigger ? false : true;
                    TintSwapTime = TintSwapTime + .05f;
                    return;
                }
            }
            else
            {
                // Shrinking drives ElapsedTime below zero. That restores the resting size and
                // restarts growth. After 0.4 s of growth the direction flips to shrinking.
                if (ElapsedTime < 0)
                {
                    ElapsedTime = 0;
                    DestRect.Width = Width;
                    DestRect.Height = Height;
                    GrowText = true;
                }

                else if (ElapsedTime > .4)
                {
                    GrowText = false;
                }


                if (GrowText)
                {
                    ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // (sin+1)/2 lies in [0,1], so the factor lies in [1,2]. Over the 0 to 0.4 s
                    // growth window it runs from about 1.5 to 1.69.
                    XScaleFactor = ((float)Math.Sin(ElapsedTime) + 1) / 2 + 1;
                    YScaleFactor = ((float)Math.Sin(ElapsedTime) + 1) / 2 + 1;
                }
                else if (!GrowText)
                {
                    ElapsedTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Negating the factor makes the same per-frame steps shrink the rectangle
                    // while ElapsedTime counts back down toward zero.
                    XScaleFactor = -(((float)Math.Sin(ElapsedTime) + 1) / 2 + 1);
                    YScaleFactor = -(((float)Math.Sin(ElapsedTime) + 1) / 2 + 1);
                }


                // The casts truncate. With multipliers 2 and 0.75 and a factor of 1.5, the
                // rectangle grows 3 px wide and 1 px tall per call, so the total change depends on
                // the frame count.
                DestRect.Width += (int)(XScaleFactor * fScaleXMultiplier);
                DestRect.Height += (int)(YScaleFactor * fScaleYMultiplier);


                // Recentres about TopCenter on the current size. The row still uses the resting
                // Height, so the row position stays fixed while the item pulses.
                DestRect.X = (int)(TopCenter.X - (DestRect.Width / 2) + ExternalAdjustment.X);
                DestRect.Y = (int)(TopCenter.Y + (MenuIndex * (VerticalSpacing + Height)) - DestRect.Height / 2 + ExternalAdjustment.Y);
            }
        }

        public void Render(GameTime gameTime)
        {
            Renderer Renderer = Renderer.Instance;
            if (Selected)
            {
                if (TintTrigger)
                {
                    Renderer.DrawSprite(LayerToDraw, ref DestRect, null, Sprite, ref SelectColor, DrawGroup.Transparent);
                }
                else
                {
                    Renderer.DrawSprite(LayerToDraw, ref DestRect, null, Sprite, ref NoTint, DrawGroup.Transparent);
                }
                /// Cannot call in Update because we are sharing with all instances
                if (OverrideFlames == false)
                {
                    // Each render of a selected item moves the shared frame counter, so the flames
                    // cycle faster when more selected items draw in a frame.
                    FlameSprite = BlueFlameAnimation.Instance.UpdateAndGetSprite();
                    Renderer.DrawSprite(LayerToDraw, ref FlamePosLeft, FlameSprite, ref NoTint, DrawGroup.Transparent);
                    Renderer.DrawSprite(LayerToDraw, ref FlamePosRight, FlameSprite, ref NoTint, DrawGroup.Transparent);
                }
            }
            else
            {
                Renderer.DrawSprite(LayerToDraw, ref DestRect, null, Sprite, ref NoTint, DrawGroup.Transparent);
            }
        }


        public void ResetFlash()
        {
            Focused = false;
            TintTrigger = true;
            // A zero threshold makes the first focused Update after reset swap the tint at once.
            TintSwapTime = 0;
            ResetScale();
        }

        public void ResetScale()
        {
            // Also clears Selected, so moving the cursor away removes the tint and flames from the
            // old item.
            Selected = false;
            ElapsedTime = 0;
            DestRect.Width = Width;
            DestRect.Height = Height;
            DestRect.X = (int)(TopCenter.X - (DestRect.Width / 2) + ExternalAdjustment.X);
            DestRect.Y = (int)(TopCenter.Y + (MenuIndex * (VerticalSpacing + DestRect.Height)) - DestRect.Height / 2 + ExternalAdjustment.Y);
        }

        public void SwapSprite(Texture2D _sprite)
        {
            // Width and Height stay as Initialize set them from the earlier sprite, so the new
            // texture is drawn at that size.
            ResetScale();
            Sprite = _sprite;
        }

        internal void AdjustPosition(int X, int Y)
        {
            DestRect.X += X;
            DestRect.Y += Y;
            // The accumulated offset is reapplied whenever Update or ResetScale recentres the
            // rectangle.
            ExternalAdjustment += new Vector2(X, Y);
        }
    }
}
