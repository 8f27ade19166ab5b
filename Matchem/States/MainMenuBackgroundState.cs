/*
 * Animated main menu background: a static backdrop, a flame animation, five pulsing tint layers,
 * eight black strips scrolling around the screen edges, and a fireplace sound tied to the options
 * volume. Draw does the animating as well as the drawing. The flame advances per drawn frame,
 * while the tints and borders advance by elapsed time. GotFocus restarts the flame counter and the
 * sound, Update only keeps the sound volume in step, and StopFireplaceSound ends the sound from
 * outside.
 */
#region using...

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Matchem.Settings;

using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;

#endregion

namespace Matchem.States
{
    #region MainMenu_Background

    /// <summary>
    /// Handles everything for the main menu background 
    /// </summary>
    sealed class MainMenuBackgroundState : GameState
    {
        #region Members
        /// <summary>
        /// Values index Sprites and SpriteNames, and Count is the number of textures loaded, so a
        /// new sprite must go before Count and get a matching path at the same index.
        /// </summary>
        internal enum            Sprite { MainMenuBG, BGTilt1, BGTilt2, BGTilt3, Flame1, Flame2, Flame3, Flame4, Flame5, Flame6, Flame7, Flame8, BlackBorder, Count }
        private Texture2D[]      Sprites = new Microsoft.Xna.Framework.Graphics.Texture2D[(int)Sprite.Count];
        /// <summary>
        /// Paths are in Sprite order; the constructor loads entries 0 up to Sprite.Count minus one.
        /// </summary>
        private readonly string[] SpriteNames = new string[] { "sprites\\MainMenuBG02",     // 0 - MainMenuBG
                                                                                 "sprites\\BGTilt6Close",      // 1 - BGTilt1
                                                                                 "sprites\\BGTilt7Close",      // 2 - BGTilt2
                                                                                 "sprites\\BGTilt8Close",      // 3 - BGTilt3
                                                                                 "sprites\\FlameFrame001",    // 4 - Flame1
                                                                                 "sprites\\FlameFrame002",    // 5 - Flame2
                                                                                 "sprites\\FlameFrame003",    // 6 - Flame3
                                                                                 "sprites\\FlameFrame004",    // 7 - Flame4
                                                                                 "sprites\\FlameFrame005",    // 8 - Flame5
                                                                                 "sprites\\FlameFrame006",    // 9 - Flame6
                                                                                 "sprites\\FlameFrame007",    // 10- Flame7
                                                                                 "sprites\\FlameFrame008",    // 11- Flame8
                                                                                 "sprites\\BlackBorder",      // 12- Black Border
                                                                                 "sprites\\MenuBars",         // 13- Menu Bars
                                                                               };

        /// <summary>
        /// Counted in Draw calls, not time, so the flame speed follows the frame rate; eight frames
        /// at five draws each give a 40-draw cycle.
        /// </summary>
        private const int        NumFramesPerFlameAnimation = 5;        // Num of frames that a flame in the animation will last for
        private int              NumFramesUntilNextFlameAnimation = NumFramesPerFlameAnimation;
        private Sprite           CurrentFlameIndex = Sprite.Flame1;
        /// <summary>
        /// Null when no sound is playing; StartFireplaceSound checks this to avoid starting a
        /// second instance.
        /// </summary>
        public  SoundEffectInstance FireCracking;

        // Alpha animation in background tilt
        private float[] TiltAlphaAnimSpeeds = { -204.0f, -65.28f, -49.5975f, -79.56f, -76.5f };   // Speed per sec
        /// <summary>
        /// Per-layer bounds the alpha bounces between; the speed's sign flips at each bound, so
        /// TiltAlphaAnimSpeeds is changed while running.
        /// </summary>
        private byte []
                TiltAlphaAnimMin    = { 0, 0, 0, 80, 40 };                      // Min Alpha for color
        private byte[]
                TiltAlphaAnimMax    = { 255, 255, 255, 150, 150 };              // Max Alpha for color
        /// <summary>
        /// All start opaque white, so on the first Draw layers 3 and 4, whose maximum is 150, are
        /// clamped straight down to 150 and start falling.
        /// </summary>
        private Color[] TiltColors  = { Color.White, Color.White, Color.White, Color.White, Color.White };


        /// <summary>
        /// Rectangle is a struct, so these are private copies that Draw moves freely; a reset
        /// reassigns the SplashScreen value.
        /// </summary>
        private Rectangle       TopBorderRect                   = SplashScreen.TopBorderRect;
        private Rectangle       LeftBorderRect                  = SplashScreen.LeftBorderRect;
        private Rectangle       RightBorderRect                 = SplashScreen.RightBorderRect;
        private Rectangle       BottomBorderRect                = SplashScreen.BottomBorderRect;

        private Rectangle       TrailingTopBorderRect           = SplashScreen.TrailingTopBorderRect;
        private Rectangle       TrailingLeftBorderRect          = SplashScreen.TrailingLeftBorderRect;
        private Rectangle       TrailingRightBorderRect         = SplashScreen.TrailingRightBorderRect;
        private Rectangle       TrailingBottomBorderRect        = SplashScreen.TrailingBottomBorderRect;

        private int             TopBorderThreshold              = SplashScreen.TopBorderThreshold;
        private int             LeftBorderThreshold             = SplashScreen.LeftBorderThreshold;
        private int             RightBorderThreshold            = SplashScreen.RightBorderThreshold;
        private int             BottomBorderThreshold           = SplashScreen.BottomBorderThreshold;

        private Vector2         BorderOrigin                    = SplashScreen.BorderOrigin;


        public  Vector2 FlamePosition                           = new Vector2(505, 325);         // Bottous-center

        /// <summary>
        /// Alpha 178 of 255 makes the flame about 70 percent opaque.
        /// </summary>
        private Color Trans80 = new Color(255, 255, 255, 178);
        private Color NoTint = Color.White;
        /// <summary>
        /// Held in fields because DrawSprite takes them by ref, and ref needs a variable rather
        /// than a property such as Vector2.Zero or Color.White.
        /// </summary>
        private Vector2 Zero = Vector2.Zero;
        private Vector2 BGTiltOffset0 = new Vector2(11, -4);
        private Vector2 BGTiltOffset1 = new Vector2(11, -8);
        /// <summary>
        /// Pixels per millisecond of frame time; Draw truncates the product to whole pixels.
        /// </summary>
        private float BorderMovementSpeed = 0.1f;

        #endregion

        #region Constructor
        /////////////////////////////////////////////////////////////////////////////////////
        // Time to load stuffs
        /////////////////////////////////////////////////////////////////////////////////////
        public MainMenuBackgroundState(Game game) :
             base(game)
        {
            // Load all sprites
            for(int s = 0; s < (int)Sprite.Count; ++s)
            {
                Sprites[s] = game.Content.Load<Texture2D>(SpriteNames[s]);
            }
        }
        #endregion

        #region GameState: Property Modifiers

        // We're not going to draw others...
        public override bool ShouldDrawPrevious { get { return false; } }

        // Don't update others as well!
        public override bool ShouldUpdatePrevious { get { return false; } }

        /////////////////////////////////////////////////////////////////////////////////////
        public override void Initialize() { }

        public override void Deinitialize() { }

        /////////////////////////////////////////////////////////////////////////////////////
        public override void GotFocus()
        {
            base.GotFocus();
            // Restarts the flame counter each time focus returns; the sound only starts if none is
            // playing.
            NumFramesUntilNextFlameAnimation = NumFramesPerFlameAnimation;
            StartFireplaceSound();
        }


        public void StopFireplaceSound()
        {
            if (FireCracking != null)
            {
                FireCracking.Stop();
                // Clearing the reference lets StartFireplaceSound create a new instance later.
                FireCracking = null;
            }
        }

        public void StartFireplaceSound()
        {
            if (FireCracking == null)
            {
                // The options volume is divided by 100, so a setting of 75 plays at 0.75.
                float vol = ((MatchemGame)game).optionsManager.Options.SoundVolume/100.0f;
                FireCracking = ((MatchemGame)game).SoundManager.Play(FXClip.FireCracking, true, vol);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Re-reads the volume on every update so option changes apply to the sound already
            // playing.
            if (FireCracking != null)
                FireCracking.Volume = ((MatchemGame)game).optionsManager.Options.SoundVolume/100.0f;
        }

        #endregion

        //////////////////////////////////////////////////
        /// Draw
        //////////////////////////////////////////////////
        public override void Draw(GameTime gameTime)
        {
            // Animtion flame images
            if (--NumFramesUntilNextFlameAnimation <= 0)
            {
                // The enum increment walks Flame1 to Flame8, values 4 to 11, and wraps back to
                // Flame1 after Flame8.
                if (++CurrentFlameIndex > Sprite.Flame8)
                    CurrentFlameIndex = Sprite.Flame1;

                NumFramesUntilNextFlameAnimation = NumFramesPerFlameAnimation;
            }
            
            // Animate bg colors
            for (int i = 0; i < TiltColors.Length; i++)
            {
                // Update with delta
                float alpha = (float)(TiltColors[i].A + TiltAlphaAnimSpeeds[i] * gameTime.ElapsedGameTime.TotalSeconds);
                // Example: layer 0 at alpha 255 with speed -204 and a 1/60 s frame gives 251.6,
                // stored as 251. Once the value drops below 0, it is clamped to 0 and the speed
                // becomes +204.
                if(alpha > TiltAlphaAnimMax[i])
                {
                    TiltAlphaAnimSpeeds[i] = -System.Math.Abs(TiltAlphaAnimSpeeds[i]);
                    alpha = TiltAlphaAnimMax[i];
                }
                else if(alpha < TiltAlphaAnimMin[i])
                {
                    TiltAlphaAnimSpeeds[i] =  System.Math.Abs(TiltAlphaAnimSpeeds[i]);
                    alpha = TiltAlphaAnimMin[i];
                }
                // The clamp above keeps alpha between the layer's bounds, all of which fit a byte,
                // before this cast.
                TiltColors[i].A = (byte)alpha;
            }



            // Draw order inside the Background layer: the base backdrop, then the flame, then
            // BGTilt1 three times (two offset copies plus one in place), then BGTilt2 and BGTilt3,
            // each with its own pulsing tint, and the borders last.
            Renderer renderer = Renderer.Instance;
            // Base BG
            renderer.DrawSprite(Node2D.Layer.Background, ref Zero, Sprites[(int)MainMenuBackgroundState.Sprite.MainMenuBG], ref NoTint, DrawGroup.Transparent);

            // Flame animation
            renderer.DrawSprite(Node2D.Layer.Background, ref FlamePosition, GetCurrentFlameSprite(), ref Trans80, DrawGroup.Transparent);

            // Offset bg tints...
            renderer.DrawSprite(Node2D.Layer.Background, ref BGTiltOffset0, Sprites[(int)MainMenuBackgroundState.Sprite.BGTilt1], ref TiltColors[0], DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref BGTiltOffset1, Sprites[(int)MainMenuBackgroundState.Sprite.BGTilt1], ref TiltColors[1], DrawGroup.Transparent);

            // Same position bg tints...
            renderer.DrawSprite(Node2D.Layer.Background, ref Zero, Sprites[(int)MainMenuBackgroundState.Sprite.BGTilt1], ref TiltColors[2], DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref Zero, Sprites[(int)MainMenuBackgroundState.Sprite.BGTilt2], ref TiltColors[3], DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref Zero, Sprites[(int)MainMenuBackgroundState.Sprite.BGTilt3], ref TiltColors[4], DrawGroup.Transparent);


            // Moving border lines

            // Movment (X-axis for horizontal, Y-axis for vertical, and in pixel...
            TopBorderRect.X                             += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            // Movement is the millisecond component of the frame time times 0.1, truncated: a 16
            // ms frame moves 1 pixel, and any frame under 10 ms moves none. Top goes right, left
            // goes up, right goes down and bottom goes left, with each trailing strip matching its
            // lead.
            LeftBorderRect.Y                            -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            RightBorderRect.Y                           += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            BottomBorderRect.X                          -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);

            TrailingTopBorderRect.X                     += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            TrailingLeftBorderRect.Y                    -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            TrailingRightBorderRect.Y                   += (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);
            TrailingBottomBorderRect.X                  -= (int)(gameTime.ElapsedGameTime.Milliseconds * BorderMovementSpeed);


            // Reset
            if (TopBorderRect.X > TopBorderThreshold)   
            {
                // Both strips reset together so the trailing one stays one strip length behind:
                // when the top lead passes X 1280 the trailing strip is near 0, and it jumps to
                // -1280 as the lead returns to 0.
                TopBorderRect = SplashScreen.TopBorderRect;
                TrailingTopBorderRect = SplashScreen.TrailingTopBorderRect;
            }
            if (LeftBorderRect.Y < LeftBorderThreshold)
            {
                // The left lead resets from below Y -360 back to 360, with its trailing strip back
                // to 1080.
                LeftBorderRect = SplashScreen.LeftBorderRect;
                TrailingLeftBorderRect = SplashScreen.TrailingLeftBorderRect;
            }
            if (RightBorderRect.Y > RightBorderThreshold)
            {
                // The right pair mirrors the left, resetting once the lead passes Y 1080.
                RightBorderRect = SplashScreen.RightBorderRect;
                TrailingRightBorderRect = SplashScreen.TrailingRightBorderRect;
            }
            if (BottomBorderRect.X < BottomBorderThreshold)
            {
                // The bottom lead returns from below X -640 to 640, and its trailing strip to
                // 1920.
                BottomBorderRect = SplashScreen.BottomBorderRect;
                TrailingBottomBorderRect = SplashScreen.TrailingBottomBorderRect;
            }

            // The top strip is drawn unrotated; the side strips turn a quarter turn either way and
            // the bottom strips a half turn about BorderOrigin, all using the one BlackBorder
            // texture.
            renderer.DrawSprite(Node2D.Layer.Background, ref TopBorderRect,                                         Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref LeftBorderRect,    null,            Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, -MathHelper.PiOver2, ref BorderOrigin, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref RightBorderRect,   null,            Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, MathHelper.PiOver2, ref BorderOrigin, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref BottomBorderRect,  null,            Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, MathHelper.Pi, ref BorderOrigin, DrawGroup.Transparent);

            renderer.DrawSprite(Node2D.Layer.Background, ref TrailingTopBorderRect,                                 Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref TrailingLeftBorderRect,        null,                   Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, -MathHelper.PiOver2,  ref BorderOrigin, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref TrailingRightBorderRect,       null,                   Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, MathHelper.PiOver2, ref BorderOrigin, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Background, ref TrailingBottomBorderRect,      null,                   Sprites[(int)MainMenuBackgroundState.Sprite.BlackBorder], ref NoTint, MathHelper.Pi, ref BorderOrigin, DrawGroup.Transparent);

            
        }

        /// <summary>
        /// Returns the texture for the flame frame that Draw last selected.
        /// </summary>
        public Texture2D GetCurrentFlameSprite()
        {
            return Sprites[(int)CurrentFlameIndex];
        }
    }
    #endregion
}
