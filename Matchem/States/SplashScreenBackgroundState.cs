/*
 * Draws an animated backdrop: a base image, a looping flame, three pulsing overlay layers, two
 * flares, two candles and black border strips that scroll along the screen edges. All animation
 * runs in Draw, since Update does nothing. Frame-flip timing is counted in drawn frames, while
 * alpha pulses and border movement scale with elapsed time. Sprites is indexed by the Sprite enum,
 * so SpriteNames must list textures in the same order. The state draws nothing beneath it and is
 * the bottom of the stack it sits in.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Matchem.Settings;
using Microsoft.Xna.Framework.Input;

namespace Matchem.States
{
    // This state serves as a static background for the game
    internal sealed class SplashScreenBackgroundState : GameplayLib.GameState
    {
        /// <summary>
        /// Each frame group is contiguous, so the animations step a Sprite value by one and wrap at
        /// the last frame. The tilt arrays are indexed by offset from BGTilt1.
        /// </summary>
        internal enum Sprite : int {MainMenuBG = 0, BGTilt1, BGTilt2, BGTilt3, Flame1, Flame2, Flame3, Flame4, Flame5, Flame6, Flame7,
            Flame8, Flare, Candle1, Candle2, Candle3, Candle4 , Candle5, Candle6, Candle7, Candle8,BlackBorder,  Count };
        /// <summary>
        /// This is filled in the constructor from SpriteNames, index for index.
        /// </summary>
        private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];
        private readonly string[] SpriteNames = {
                                             @"sprites\MainMenuBG" ,
                                             @"sprites\BGTilt1" ,
                                             @"sprites\BGTilt2" ,
                                             @"sprites\BGTilt3" ,
                                             
                                             //flame animation
                                             @"sprites\FlameFrame001",@"sprites\FlameFrame002",@"sprites\FlameFrame003",@"sprites\FlameFrame004",
                                             @"sprites\FlameFrame005",@"sprites\FlameFrame006",@"sprites\FlameFrame007",@"sprites\FlameFrame008",
                                             @"sprites\Flare",
                                             @"sprites\CandleFrame001" ,@"sprites\CandleFrame002",@"sprites\CandleFrame003",@"sprites\CandleFrame004"
                                             ,@"sprites\CandleFrame005" ,@"sprites\CandleFrame006",@"sprites\CandleFrame007",@"sprites\CandleFrame008"
                                             ,@"sprites\BlackBorder"
                                             };
        /// <summary>
        /// The flame changes frame every 5 draws. With 8 frames, one loop takes 40 draws.
        /// </summary>
        private const int NumFramesPerFlameAnimation = 5;
        private int NumFramesUntilNextFlameAnimation = NumFramesPerFlameAnimation;
        private Sprite CurrentFlameIndex = Sprite.Flame1;

        /// <summary>
        /// The candles change frame every 3 draws, so one 8-frame loop takes 24 draws.
        /// </summary>
        private const int NumFramesPerCandleAnimation = 3;
        private int NumFramesUntilNextCandleAnimation = NumFramesPerCandleAnimation;
        private Sprite CurrentCandleIndexLeft = Sprite.Candle1;
        /// <summary>
        /// The right candle starts on Candle5, four frames ahead of the left, so the two never show
        /// the same frame.
        /// </summary>
        private Sprite CurrentCandleIndexRight = Sprite.Candle5;

        //the animation for the alphas
        private float[] TiltAlphaAnimSpeeds = new float[(int)Sprite.Flame1 - (int)Sprite.BGTilt1] { -(255 * 0.8f), -(156f * 0.51f), (-150 * 0.51f) };
        /// <summary>
        /// Each array has Flame1 − BGTilt1 = 3 entries, one per tilt layer. Speeds are in alpha
        /// units per second, and the sign gives the current direction. Min and max bound each
        /// layer's pulse.
        /// </summary>
        private byte[] TiltAlphaAnimMin = new byte[(int)Sprite.Flame1 - (int)Sprite.BGTilt1] { 0, 80, 40 };
        private byte[] TiltAlphaAnimMax = new byte[(int)Sprite.Flame1 - (int)Sprite.BGTilt1] { 255, 150, 150 };
        private Color[] TiltColors = new Color[(int)Sprite.Flame1 - (int)Sprite.BGTilt1] { Color.White, Color.White, Color.White };
        /// <summary>
        /// The flare pulses at 102 alpha units per second between 200 and 255. It starts moving
        /// down from white's 255.
        /// </summary>
        private float FlareAlphaAnimSpeed = -(200*0.51f);
        private Color FlareColour = Color.White;
        private readonly byte FlareAlphaAnimMin = 200, FlareAlphaAnimMax = 255;

        private Vector2 left_flare_pos = MainMenuScreen.Left_Flare_Pos;
        private Vector2 right_flare_pos = MainMenuScreen.Right_Flare_Pos;
        /// <summary>
        /// Each candle sits at a fixed (40, 15) offset from its flare.
        /// </summary>
        private Vector2 CandlePosLeft = MainMenuScreen.Left_Flare_Pos + new Vector2(40,15);
        private Vector2 CandlePosRight = MainMenuScreen.Right_Flare_Pos + new Vector2(40, 15);

        //for the black border
        private Rectangle TopBorderRect = SplashScreen.TopBorderRect;
        /// <summary>
        /// Each edge has a leading and a trailing strip. The thresholds below decide when both
        /// return to their start rectangles.
        /// </summary>
        private Rectangle LeftBorderRect = SplashScreen.LeftBorderRect;
        private Rectangle RightBorderRect = SplashScreen.RightBorderRect;
        private Rectangle BottomBorderRect = SplashScreen.BottomBorderRect;

        private Rectangle TrailingTopBorderRect = SplashScreen.TrailingTopBorderRect;
        private Rectangle TrailingLeftBorderRect = SplashScreen.TrailingLeftBorderRect;
        private Rectangle TrailingRightBorderRect = SplashScreen.TrailingRightBorderRect;
        private Rectangle TrailingBottomBorderRect = SplashScreen.TrailingBottomBorderRect;

        //sides where the border moves
        private int TopBorderThreshold = SplashScreen.TopBorderThreshold;
        private int LeftBorderThreshold = SplashScreen.LeftBorderThreshold;
        private int RightBorderThreshold = SplashScreen.RightBorderThreshold;
        private int BottomBorderThreshold = SplashScreen.BottomBorderThreshold;
        private Vector2 BorderOrigin = SplashScreen.BorderOrigin;

        //colours
        private Color Trans80 = new Color(255,255,255,178);
        private Color NoTint = Color.White;
        private Vector2 Zero = Vector2.Zero;

        //for the flamepos
        private Rectangle FlamePosition ;

        /// <summary>
        /// Only the Milliseconds part of the frame time is used, and the product is truncated. A 16
        /// ms frame moves 1.6, so 1 pixel, and any frame under 10 ms moves none.
        /// </summary>
        float BorderMovementSpeed = 0.1f; //pixels per millisecond


        #region Public members


        public SplashScreenBackgroundState(Game game)
            : base(game)
        {
            for(int i =0;i<(int)Sprite.Count;++i)
	        {
		        Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);
	        }
            // The flame frames are drawn into this fixed rectangle on the background.
            FlamePosition = new Rectangle(592,357,128,145);
        }

        public override bool ShouldDrawPrevious
        {
            // Nothing underneath is drawn, so the base image must cover the screen.
            get { return false; }
        }

        public override bool ShouldUpdatePrevious
        {
            get { return false; }
        }

        public override void Initialize()
        {
           
        }

        public override void Deinitialize()
        {
            
        }

        public override void GotFocus()
        {
            base.GotFocus();

        }
        /// <summary>
        /// Animation is advanced in Draw instead of here.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
           
        }

        public override void Draw(GameTime gameTime)
        {
            //start animating the sprites...
            //flame animation
            if (--NumFramesUntilNextFlameAnimation <= 0)
            {
                // This advances the flame frame, wrapping from Flame8 back to Flame1.
                if ((int)(++CurrentFlameIndex) > (int)Sprite.Flame8)
                    CurrentFlameIndex = Sprite.Flame1;
                NumFramesUntilNextFlameAnimation = NumFramesPerFlameAnimation;
            }
            if (--NumFramesUntilNextCandleAnimation <= 0)
            {
                // Both candles step together and wrap separately at Candle8, which keeps their
                // four-frame offset.
                if ((int)(++CurrentCandleIndexLeft) > (int)Sprite.Candle8)
                    CurrentCandleIndexLeft = Sprite.Candle1;
                if ((int)(++CurrentCandleIndexRight) > (int)Sprite.Candle8)
                    CurrentCandleIndexRight = Sprite.Candle1;
                NumFramesUntilNextCandleAnimation = NumFramesPerCandleAnimation;
            }
            
            //now animate the alphas!

            //tilt anims first:
            float a = 0;
            for (int i = 0; i < TiltColors.Length; ++i)
            {

                // The alpha moves by speed × frame time. At a bound it is clamped, and the speed's
                // sign is set with Math.Abs rather than flipped, so it cannot reverse again on the
                // next frame. Every layer starts at white's 255: layer 1 first exceeds its 150
                // maximum, is clamped to 150, and keeps moving down.
                a = TiltColors[i].A + (float)(TiltAlphaAnimSpeeds[i] * gameTime.ElapsedGameTime.TotalSeconds);
                if (a > TiltAlphaAnimMax[i])
                {
                    TiltAlphaAnimSpeeds[i] = -Math.Abs(TiltAlphaAnimSpeeds[i]);
                    a = TiltAlphaAnimMax[i];
                }
                else if (a < TiltAlphaAnimMin[i])
                {
                    TiltAlphaAnimSpeeds[i] = Math.Abs(TiltAlphaAnimSpeeds[i]);
                    a = TiltAlphaAnimMin[i];
                }
                // The cast drops the fraction. For example, 100 − 79.56 × 0.016 = 98.73 is stored
                // as 98.
                TiltColors[i].A = (byte)a;

            }
            // This uses the same bounce as the tilt layers, between 200 and 255.
            a = FlareColour.A + (float)(FlareAlphaAnimSpeed * gameTime.ElapsedGameTime.TotalSeconds);
            if (a > FlareAlphaAnimMax)
            {
                FlareAlphaAnimSpeed = -Math.Abs(FlareAlphaAnimSpeed);
                a = FlareAlphaAnimMax;
            }
            else if (a < FlareAlphaAnimMin)
            {
                FlareAlphaAnimSpeed = Math.Abs(FlareAlphaAnimSpeed);
                a = FlareAlphaAnimMin;
            }
            FlareColour.A = (byte)a;


            //now do the rendering...
            RenderLib.Renderer renderer = RenderLib.Renderer.Instance;
            // The opaque base image is drawn first, at the origin. Everything after it in
            // Background is layered on top with transparency.
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref Zero, Sprites[(int)Sprite.MainMenuBG],
            ref NoTint, RenderLib.DrawGroup.Opaque);
            // The flame uses Trans80, white at alpha 178.
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref FlamePosition, Sprites[(int)CurrentFlameIndex],
            ref Trans80, RenderLib.DrawGroup.Transparent);

            //the flicker sprites:
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref Zero, Sprites[(int)Sprite.BGTilt1],
   ref TiltColors[(int)Sprite.BGTilt1 - (int)Sprite.BGTilt1], RenderLib.DrawGroup.Transparent);
            // Subtracting BGTilt1 maps each tilt sprite to its colour slot, 0 to 2.
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref Zero, Sprites[(int)Sprite.BGTilt2],
   ref TiltColors[(int)Sprite.BGTilt2 - (int)Sprite.BGTilt1], RenderLib.DrawGroup.Transparent);
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref Zero, Sprites[(int)Sprite.BGTilt3],
   ref TiltColors[(int)Sprite.BGTilt3 - (int)Sprite.BGTilt1], RenderLib.DrawGroup.Transparent);

            // Both flares share FlareColour, so they pulse in step.
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref left_flare_pos, Sprites[(int)Sprite.Flare],
            ref FlareColour, RenderLib.DrawGroup.Transparent);
            renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref right_flare_pos, Sprites[(int)Sprite.Flare],
   ref FlareColour, RenderLib.DrawGroup.Transparent);

   renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref CandlePosLeft, Sprites[(int)CurrentCandleIndexLeft],
ref NoTint, RenderLib.DrawGroup.Transparent);
   renderer.DrawSprite(RenderLib.Node2D.Layer.Background, ref CandlePosRight, Sprites[(int)CurrentCandleIndexRight],
ref NoTint, RenderLib.DrawGroup.Transparent);




            //now do the border!
            TopBorderRect.X += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            // The top strip moves right, left moves up, right moves down and bottom moves left,
            // each at the same speed.
            LeftBorderRect.Y -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
   
            RightBorderRect.Y += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            BottomBorderRect.X -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);


//now the trailing parts
            TrailingTopBorderRect.X += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            // The trailing strips move exactly as the leading ones, so the gap between each pair
            // stays constant.
            TrailingLeftBorderRect.Y -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            TrailingRightBorderRect.Y += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            TrailingBottomBorderRect.X -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);



// Each comparison follows its strip's direction. When a leading strip passes its threshold, both
// it and its trailing partner snap back to their start rectangles, making the motion loop.
if (TopBorderRect.X > TopBorderThreshold)
{
TopBorderRect = SplashScreen.TopBorderRect;
TrailingTopBorderRect = SplashScreen.TrailingTopBorderRect;
}
if (LeftBorderRect.Y < LeftBorderThreshold)
{
LeftBorderRect = SplashScreen.LeftBorderRect;
TrailingLeftBorderRect = SplashScreen.TrailingLeftBorderRect;
}
if (RightBorderRect.Y > RightBorderThreshold)
{
RightBorderRect = SplashScreen.RightBorderRect;
TrailingRightBorderRect = SplashScreen.TrailingRightBorderRect;
}
if (BottomBorderRect.X < BottomBorderThreshold)
{
BottomBorderRect = SplashScreen.BottomBorderRect;
TrailingBottomBorderRect = SplashScreen.TrailingBottomBorderRect;
}

// The border strips go on the Middle layer, not Background. The top strip is drawn unrotated.
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TopBorderRect, Sprites[(int)Sprite.BlackBorder],
   ref NoTint, RenderLib.DrawGroup.Transparent);
// One strip texture serves all four edges by rotating it −π/2, π/2 or π about BorderOrigin.
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref LeftBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, -MathHelper.PiOver2, ref BorderOrigin, RenderLib.DrawGroup.Transparent);
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref RightBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, MathHelper.PiOver2, ref BorderOrigin, RenderLib.DrawGroup.Transparent);
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref BottomBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, MathHelper.Pi, ref BorderOrigin, RenderLib.DrawGroup.Transparent);


// The trailing strips repeat the same rotations as their leading counterparts.
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TrailingTopBorderRect, Sprites[(int)Sprite.BlackBorder],
   ref NoTint, RenderLib.DrawGroup.Transparent);
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TrailingLeftBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, -MathHelper.PiOver2, ref BorderOrigin, RenderLib.DrawGroup.Transparent);
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TrailingRightBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, MathHelper.PiOver2, ref BorderOrigin, RenderLib.DrawGroup.Transparent);
renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TrailingBottomBorderRect, null, Sprites[(int)Sprite.BlackBorder],
ref NoTint, MathHelper.Pi, ref BorderOrigin, RenderLib.DrawGroup.Transparent);




        }

        #endregion
    }
}
