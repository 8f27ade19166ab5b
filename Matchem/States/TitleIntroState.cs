/*
 * Plays the opening title sequence: a curtain with a fading logo, a cross-fade to a "Presents"
 * sprite, the curtain sliding up to reveal the AvatarHunter title, then a switch to the splash
 * screen. As Update adds up elapsed seconds, the Transition stage steps forward through
 * TransitionTime, which holds one duration per stage. Draw picks what to render, and the fade
 * alpha, from the current stage and the time spent in it. The constructor calls LoadAllContent and
 * starts the intro music, and Update holds at PresentFadeOut until the game's loading state
 * reaches 2. Initialize loads the curtain that Draw needs, and two moving spotlights are drawn
 * until the curtain pull begins.
 */
using System;
using System.Linq;
using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ControllerLib;
using Matchem;
using Matchem.Settings;

namespace Matchem.States
{
    internal sealed class TitleIntroState : GameState
    {
        #region SubTypes

        /// <summary>
        /// Indexes both Sprites and SpriteNames, and Count sizes both arrays, so the path list must
        /// follow this order.
        /// </summary>
        private enum Sprite
        {
            Curtain = 0,
            Logo,
            SpotLight,
            AvatarHunter,

            Count
        }

        /// <summary>
        /// Stages in play order; Update advances with ++, so this order is the sequence, and each
        /// value also indexes TransitionTime.
        /// </summary>
        private enum Transition
        {
            Initial = 0,
            LogoFadeIn,
            LogoStay,
            LogoFadeOutPresentFadeIn,
            PresentStay,
            PresentFadeOut,
            CurtainPull,
            End
        }

        #endregion

        #region Fields

        private SpriteFont TitleFont;
        private Vector2 PositionLogo;
        private Vector2 PositionCurtain;
        private Vector2 PositionPresents;
        private Vector2 MatchemPosition;
        private Texture2D SpritePresents;

        /// <summary>
        /// Pixel height of the curtain texture, set in Initialize; the curtain pull slides the
        /// curtain up by this much.
        /// </summary>
        private int CurtainHeight;
        /// <summary>
        /// Seconds spent in the current stage; reset to 0 on each advance.
        /// </summary>
        private float ElapsedTime;
        private Transition transition;

        #endregion

        #region Constants

        /// <summary>
        /// One duration per Transition value, in enum order. Initial's 0 means the first Update
        /// with any elapsed time moves on at once.
        /// </summary>
        private readonly float[] TransitionTime = new float[]
        {
            0.0f,   // Transition.Initial
            1.0f,   // Transition.LogoFadeIn
            0.5f,   // Transition.LogoStay
            1.0f,   // Transition.LogoFadeOutPresentFadeIn
            1.0f,   // Transition.PresentStay
            2.0f,   // Transition.PresentFadeOut
            0.5f,   // Transition.CurtainPull
            0.1f,   // Transition.End
        };

        /// <summary>
        /// Content paths in Sprite order.
        /// </summary>
        private readonly string[] SpriteNames = new string[(int)Sprite.Count]
        {
            @"sprites\titlecurtain",
            @"sprites\titlelogo",
            @"sprites\TitleCurtin_Spotlight",
            @"sprites\TEXT\AvatarHunter",
        };

        #endregion

        #region Properties

        /// <summary>
        /// The previous state stays drawn under the intro but is not updated.
        /// </summary>
        public override bool ShouldDrawPrevious
        {
            get { return (true); }
        }

        public override bool ShouldUpdatePrevious
        {
            get { return (false); }
        }

        #endregion

        #region Constructor

        private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];

        // Spotlight listing
        private Vector2 SpotLightMoveRange = Settings.Global.ScreenDimension;
        /// <summary>
        /// Both colours start fully transparent, and Draw sets their alpha per stage.
        /// </summary>
        private Color PresentsColor = new Color(Matchem.Settings.TitleIntroScreen.PresentsColour, 0);
        private Color SpriteLogoColor = new Color(255, 255, 255, 0);

        /// <summary>
        /// Loads everything except the curtain, which Initialize loads. Positions are centres from
        /// the settings moved by half the texture size: a 400 x 200 logo centred at (640, 360) is
        /// drawn from (440, 260).
        /// </summary>
        public TitleIntroState(Game game)
            : base(game)
        {
            Texture2D logo = LoadSprite(Sprite.Logo);

            this.PositionLogo.X = Matchem.Settings.TitleIntroScreen.LogoPositionCenter.X - (logo.Width / 2);
            this.PositionLogo.Y = Matchem.Settings.TitleIntroScreen.LogoPositionCenter.Y - (logo.Height / 2);

            LoadSprite(Sprite.SpotLight);

            MatchemGame loadingGame = (MatchemGame)game;
            // Update later waits on GetLoadingState before it leaves PresentFadeOut.
            loadingGame.LoadAllContent();

            this.TitleFont = game.Content.Load<SpriteFont>("fonts\\Title");

            this.SpritePresents = game.Content.Load<Texture2D>("sprites\\TEXT\\Presents");
            Vector2 textSize = new Vector2();
            textSize.X = this.SpritePresents.Width;
            textSize.Y = this.SpritePresents.Height;
            this.PositionPresents = Settings.TitleIntroScreen.PresentsPositionCenter - (textSize / 2);

            LoadSprite(Sprite.AvatarHunter);
            this.MatchemPosition = Settings.TitleIntroScreen.MatchemPositionCenter;
            {
                this.MatchemPosition.X -= this.Sprites[(int)Sprite.AvatarHunter].Width / 2;
                this.MatchemPosition.Y -= this.Sprites[(int)Sprite.AvatarHunter].Height / 2;
            }

            // Must run before Draw uses SpotLightAnimation.Instance.
            SpotLightAnimation.Create();

            // GameHasControl is false while the player's own music is playing, and then the intro
            // song is not started.
            if (MediaPlayer.GameHasControl)
            {
                Song song = game.Content.Load<Song>("sound\\intro");
                MediaPlayer.IsRepeating = false;
                MediaPlayer.Volume = 0.5f;
                MediaPlayer.Play(song);
            }

            System.GC.Collect();
        }

        #endregion

        /// <summary>
        /// Stores the texture in its Sprites slot and returns it, so callers can read its size.
        /// </summary>
        private Texture2D LoadSprite(Sprite sprite)
        {
            int spriteIndex = (int)sprite;
            this.Sprites[spriteIndex] = game.Content.Load<Texture2D>(this.SpriteNames[spriteIndex]);

            return this.Sprites[spriteIndex];
        }

        /// <summary>
        /// In LogoStay (0.5 s) the stage advances on the first frame where ElapsedTime exceeds 0.5;
        /// any overshoot is dropped because ElapsedTime restarts at 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            this.ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.ElapsedTime > this.TransitionTime[(int)this.transition])
            {
                if (this.transition == Transition.End)
                {
                    this.gameStateManager.ChangeState(((MatchemGame)this.game).StateSplashScreen, true);
                    return;
                }
                else if (this.transition == Transition.PresentFadeOut)
                {
                    MatchemGame loadingGame = (MatchemGame)this.game;
                    // Returning here neither advances the stage nor resets ElapsedTime, so the
                    // stage is held. Meanwhile Draw's clamped fade keeps the Presents sprite at
                    // alpha 0.
                    if ((int)loadingGame.GetLoadingState() < 2)
                    {
                        return;
                    }

                    System.GC.Collect();
                }

                ++this.transition;
                this.ElapsedTime = 0.0f;
            }
        }

        private void DrawSprite(Sprite sprite, ref Vector2 position, ref Color tint)
        {
            Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref position, this.Sprites[(int)sprite], ref tint, DrawGroup.Transparent);
        }

        public override void Draw(GameTime gameTime)
        {
            // Do render
            Vector2 curtainOffset = Vector2.Zero;
            Color spriteTint = Color.White;

            // fadedAlpha climbs from 0 to 255 across the current stage, and fadeOutAlpha mirrors
            // it: 0.5 s into the 1 s LogoFadeIn gives 127 and 128. A zero-length stage gives 0
            // instead of dividing by zero.
            float fadeTime = TransitionTime[(int)this.transition];
            byte fadedAlpha = (byte)(fadeTime > 0.0f ? Math.Min(this.ElapsedTime * 255.0f / fadeTime, 255.0f) : 0);
            byte fadeOutAlpha = (byte)Math.Max(255 - fadedAlpha, 0);
            switch (this.transition)
            {
                case Transition.LogoFadeIn:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);
                    this.SpriteLogoColor.A = fadedAlpha;
                    Renderer.Instance.DrawSprite(Node2D.Layer.Foreground, ref this.PositionLogo, this.Sprites[(int)Sprite.Logo], ref this.SpriteLogoColor, DrawGroup.Transparent);
                    break;

                case Transition.LogoStay:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);
                    Renderer.Instance.DrawSprite(Node2D.Layer.Foreground, ref this.PositionLogo, this.Sprites[(int)Sprite.Logo], ref spriteTint, DrawGroup.Transparent);
                    break;

                // The logo and the Presents sprite cross-fade on the same elapsed fraction.
                case Transition.LogoFadeOutPresentFadeIn:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);
                    this.SpriteLogoColor.A = fadeOutAlpha;
                    Renderer.Instance.DrawSprite(Node2D.Layer.Foreground, ref this.PositionLogo, this.Sprites[(int)Sprite.Logo], ref this.SpriteLogoColor, DrawGroup.Transparent);

                    this.PresentsColor.A = fadedAlpha;
                    Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref this.PositionPresents, this.SpritePresents, ref this.PresentsColor, DrawGroup.Transparent);
                    break;

                case Transition.PresentStay:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);

                    this.PresentsColor.A = 255;
                    Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref this.PositionPresents, this.SpritePresents, ref this.PresentsColor, DrawGroup.Transparent);
                    break;

                case Transition.PresentFadeOut:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);

                    this.PresentsColor.A = fadeOutAlpha;
                    Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref this.PositionPresents, this.SpritePresents, ref this.PresentsColor, DrawGroup.Transparent);
                    break;

                // The title is drawn before the curtain, and the curtain's Y goes from 0 to
                // -CurtainHeight over the 0.5 s stage: at 0.25 s a 720-pixel curtain sits at -360.
                case Transition.CurtainPull:
                    Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref this.MatchemPosition, this.Sprites[(int)Sprite.AvatarHunter], ref spriteTint, DrawGroup.Transparent);

                    this.PositionCurtain.Y = -(this.ElapsedTime * this.CurtainHeight / fadeTime);
                    DrawSprite(Sprite.Curtain, ref this.PositionCurtain, ref spriteTint);
                    break;

                case Transition.End:
                    Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref this.MatchemPosition, this.Sprites[(int)Sprite.AvatarHunter], ref spriteTint, DrawGroup.Transparent);
                    break;

                case Transition.Initial:
                default:
                    DrawSprite(Sprite.Curtain, ref curtainOffset, ref spriteTint);
                    break;
            }

            // Draw Spot Lights
            if (this.transition < Transition.CurtainPull)
            {
                // The spotlights follow total game time rather than stage time, so their motion
                // runs on unbroken across stages. Each one is centred on its computed point by
                // subtracting half the sprite size.
                float timeSeconds = (float)gameTime.TotalGameTime.TotalSeconds;
                Vector2 spotLightPosition = Vector2.Zero;

                SpotLightAnimation.Instance.GetSpotlightPosition(SpotLight.One, timeSeconds, ref this.SpotLightMoveRange, out spotLightPosition);
                spotLightPosition.X -= this.Sprites[(int)Sprite.SpotLight].Width / 2;
                spotLightPosition.Y -= this.Sprites[(int)Sprite.SpotLight].Height / 2;
                DrawSprite(Sprite.SpotLight, ref spotLightPosition, ref spriteTint);

                SpotLightAnimation.Instance.GetSpotlightPosition(SpotLight.Two, timeSeconds, ref this.SpotLightMoveRange, out spotLightPosition);
                spotLightPosition.X -= this.Sprites[(int)Sprite.SpotLight].Width / 2;
                spotLightPosition.Y -= this.Sprites[(int)Sprite.SpotLight].Height / 2;
                DrawSprite(Sprite.SpotLight, ref spotLightPosition, ref spriteTint);
            }
        }

        /// <summary>
        /// Draw needs this sprite and CurtainHeight from the first frame.
        /// </summary>
        public override void Initialize()
        {
            Texture2D curtain = LoadSprite(Sprite.Curtain);
            this.CurtainHeight = curtain.Height;
        }

        /// <summary>
        /// Drops every texture reference held in Sprites.
        /// </summary>
        public override void Deinitialize()
        {
            for (int i = 0; i < (int)Sprite.Count; ++i)
            {
                this.Sprites[i] = null;
            }
        }
    }
}
