/*
 * Shows the credits as a looping cycle of pages drawn over the previous state, with background
 * music and a long-delayed voice clip. The constructor loads each credit image once into four
 * CreditItem arrays, centring every image on a column that steps down the screen. It then adjusts
 * some colours and the second logo's placement. Draw runs the page cycle: the current page fades
 * in over 1.5 s while the previous page fades out with the complementary alpha, then holds for 3 s
 * before the next page, wrapping from Logo back to Developers. Update starts the music and voice
 * clip after their delays and pops the state on Back; Initialize sets those delays, and
 * Deinitialize stops whatever was started.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

using GameplayLib;
using ControllerLib;
using RenderLib;
using RenderLib.Node2D;
using ComponentLib;
using MatchemRuntimeData;

#endregion

namespace Matchem.States
{
    internal sealed class CreditsScreenState : GameState
    {
        /// <summary>
        /// One pre-positioned credit image; DestRect holds its final screen rectangle, so drawing
        /// does no layout work per frame.
        /// </summary>
        internal struct CreditItem
        {
            internal Rectangle DestRect;
            internal Texture2D TextImage;
            internal Color Color;
            internal float Rotation;
        }

        /// <summary>
        /// Fills creditItems from filenames, which needs at least creditItems.Length entries. Each
        /// image is centred on StartPosition, which starts at TopNamePositionCenter and moves down
        /// after each item by 50 pixels unless screenName selects another rule.
        /// </summary>
        private void LoadCreditItems(CreditItem[] creditItems,
            string[] filenames, string screenName)
        {
            Vector2 TextureLocation = Vector2.Zero;
            Vector2 StartPosition = Settings.CreditsScreen.TopNamePositionCenter;

            for (int i = 0; i < creditItems.Length; i++)
            {
                Texture2D newTexture = game.Content.Load<Texture2D>(filenames[i]);
                                
                creditItems[i].Color = Matchem.Settings.CreditsScreen.NameColour;
                creditItems[i].TextImage = newTexture;

                // Centres the image on StartPosition: a 200 by 40 image centred at (640, 200) gets
                // its top-left corner at (540, 180).
                TextureLocation.X = StartPosition.X - newTexture.Width / 2;
                TextureLocation.Y = StartPosition.Y - newTexture.Height / 2;

                creditItems[i].Rotation = 0.0f;
                creditItems[i].DestRect = new Rectangle((int)TextureLocation.X, (int)TextureLocation.Y, newTexture.Width, newTexture.Height);

                // On the Thanks page the gap after items 0 and 1 is the default 50, after item 2
                // it is 70, and after each later item 35.
                if (screenName.Equals("Thanks") && i > 1)
                {
                    if (i == 2) StartPosition.Y += 70;
                    else StartPosition.Y += 35;
                }
                // Text not in same order as file path names
                else if (screenName.Equals("Music"))
                {
                    // Items 0 and 2 on the Music page take the splash screen's press colour
                    // instead of the name colour; spacing stays 50.
                    if(i == 0 || i == 2) creditItems[i].Color = Matchem.Settings.SplashScreen.PressColour;
                    StartPosition.Y += 50;                    
                }
                else StartPosition.Y += 50;
            }
        }

        // CREDIT CONSTANTS AND DATA
        private CreditItem[] CreditItemsCore = new CreditItem[Settings.CreditsScreen.CreditsCore.Length];
        /// <summary>
        /// Each array is sized from its Settings filename list, so LoadCreditItems loads exactly
        /// one file per slot.
        /// </summary>
        private CreditItem[] CreditItemsThanks = new CreditItem[Settings.CreditsScreen.CreditsSpecialThanks.Length];
        private CreditItem[] CreditMusicThanks = new CreditItem[Settings.CreditsScreen.CreditsMusic.Length];
        private CreditItem[] CreditItemsLogo = new CreditItem[Settings.CreditsScreen.CreditsLogo.Length];
        Color NameColor = Matchem.Settings.CreditsScreen.NameColour;

        //INTERNAL SOUND DATA
        private Song CreditMusic;
        private bool musicPlaying;
        /// <summary>
        /// Milliseconds left before the music may start; Update counts it down until musicPlaying
        /// is set.
        /// </summary>
        private int delayUntilMusicPlaying;

        /// <summary>
        /// Stays null until its delay runs out; null is how Update knows the clip hasn't been
        /// created yet, and Deinitialize sets it back to null.
        /// </summary>
        private SoundEffectInstance Champion;
        private int delayUntilChampionPlaying;


        //SCREEN ELEMENTS
        private SpriteFont Font;
        private SpriteFont TitleFont;

        Texture2D CreditHeading;
        Vector2 CreditsPosition;

        private Color yellow = Color.Yellow;

        /// <summary>
        /// Page order of the cycle; Count only marks the wrap point and is never shown.
        /// </summary>
        private enum CreditPage
        {
            Developers,
            SpecialThanks,
            Music,
            Logo,
            Count
        }
        private readonly float pageFlipInterval = 3f;
        private float timeElapsedSinceLastFlip = 0f;
        /// <summary>
        /// True while a page is fully shown and counting toward the next flip; false while the
        /// current page is fading in.
        /// </summary>
        private bool flip; //flip forwards or backwards
        private float fadeInAlpha = 0f;
        private CreditPage CurrentCreditPage;

        public CreditsScreenState(Game game) : base(game)
        {
            Font = game.Content.Load<SpriteFont>("fonts\\MenuItem");
            TitleFont = game.Content.Load<SpriteFont>("fonts\\Title");

            CreditHeading = game.Content.Load<Texture2D>("sprites\\TEXT\\Credits");

            LoadCreditItems(CreditItemsCore, Settings.CreditsScreen.CreditsCore, "Credits");
            LoadCreditItems(CreditItemsThanks, Settings.CreditsScreen.CreditsSpecialThanks, "Thanks");
            LoadCreditItems(CreditMusicThanks, Settings.CreditsScreen.CreditsMusic, "Music");
            LoadCreditItems(CreditItemsLogo, Settings.CreditsScreen.CreditsLogo, "Logo");
            // Places the second logo image relative to the first, offset 348 right and 172 down,
            // scales it to 70% and rotates it by -32 degrees; skipped when there are fewer than
            // two logo items.
            if (CreditItemsLogo.Length > 1)
            {
                CreditItemsLogo[1].DestRect.X = CreditItemsLogo[0].DestRect.X + 348;
                CreditItemsLogo[1].DestRect.Y = CreditItemsLogo[0].DestRect.Y + 172;

                CreditItemsLogo[1].DestRect.Width = (int)(CreditItemsLogo[1].DestRect.Width * 0.7f);
                CreditItemsLogo[1].DestRect.Height = (int)(CreditItemsLogo[1].DestRect.Height * 0.7f);

                CreditItemsLogo[1].Rotation = MathHelper.ToRadians(-32f);
            }
            // Recolours the last two Thanks items with the press colour; CreditsSpecialThanks
            // needs at least two entries for these indices.
            for (int i = 0; i < 2; i++)
            {
                CreditItemsThanks[CreditItemsThanks.Length - 1 - i].Color = Matchem.Settings.SplashScreen.PressColour;
            }

            // Centres the heading image on CreditsPositionCenter, the same way LoadCreditItems
            // centres the names.
            CreditsPosition.X = Settings.CreditsScreen.CreditsPositionCenter.X - CreditHeading.Width / 2;
            CreditsPosition.Y = Settings.CreditsScreen.CreditsPositionCenter.Y - CreditHeading.Height / 2;


            CreditMusic = game.Content.Load<Song>(@"sound\MidnightWaltz");

        }

        public override bool ShouldDrawPrevious
        {
            get { return true; }
        }
        public override bool ShouldUpdatePrevious
        {
            get { return false; }
        }
        public override void Update(GameTime gameTime)
        {
            // Option volumes are stored as percentages; dividing by 100 gives the 0 to 1 range
            // that SoundEffect and MediaPlayer volumes use.
            float soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
            float voiceVolume = ((MatchemGame)game).optionsManager.Options.VoiceVolume / 100.0f;
            //Music
            if (!musicPlaying)
            {
                // Milliseconds is only the milliseconds component of the frame time, which equals
                // the whole frame length for frames under one second.
                delayUntilMusicPlaying -= gameTime.ElapsedGameTime.Milliseconds;

                // Music starts only when the delay is over, the game has control of the media
                // player (the user isn't playing their own music) and nothing is already playing;
                // otherwise it retries on the next frame.
                if (delayUntilMusicPlaying <= 0 && MediaPlayer.GameHasControl && (MediaPlayer.State != MediaState.Playing))
                {
                    musicPlaying = true;

                    float musicVolume = ((MatchemGame)game).optionsManager.Options.MusicVolume / 100.0f;

                    MediaPlayer.Play(CreditMusic);
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Volume = musicVolume;                    
                }
            }

            // Champion
            if (Champion == null)
            {
                // With the 900000 ms delay set in Initialize, the clip is created after about 15
                // minutes spent on this screen; it is created once and plays without looping.
                delayUntilChampionPlaying -= gameTime.ElapsedGameTime.Milliseconds;

                if (delayUntilChampionPlaying <= 0)
                {
                    Champion = ((MatchemGame)game).SoundManager.CreateSoundEffectInstance(FXClip.Champion);
                    Champion.IsLooped = false;
                    Champion.Volume = voiceVolume;
                    Champion.Play();
                }
            }

            // Any active player pressing Back closes the screen and plays the menu-back sound at
            // the sound volume.
            ControllerManager controllerManager = (ControllerManager)game.Services.GetService(typeof(IControllerManager));
            for (int i = 0; i < controllerManager.ActivePlayerIndices.Count; ++i)
            {
                if (controllerManager.GetAction((int)GameAction.Back, controllerManager.ActivePlayerIndices[i]))
                {
                    gameStateManager.PopStates(1);
                    ((MatchemGame)game).SoundManager.Play(FXClip.MenuBack, false, soundVolume);
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            Renderer myRenderer = Renderer.Instance;

            timeElapsedSinceLastFlip += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Two phases alternate. While flip is true, the page is fully visible and waits
            // pageFlipInterval seconds; then alpha drops to 0 and the next page starts fading in.
            if (flip)
            {
                if (timeElapsedSinceLastFlip >= pageFlipInterval)
                {
                    timeElapsedSinceLastFlip = 0;
                    flip = false;
                    fadeInAlpha = 0;
                    CurrentCreditPage++;
                    if (CurrentCreditPage == CreditPage.Count)
                    {
                        CurrentCreditPage = CreditPage.Developers;
                    }
                }
            }
            else
            {
                // Alpha rises 255 every 1.5 s; at 60 frames per second each frame adds about 2.83,
                // so a fade takes 90 frames.
                fadeInAlpha += (float)gameTime.ElapsedGameTime.TotalSeconds / 1.5f * 255f;
                if (fadeInAlpha >= 255)
                {
                    fadeInAlpha = 255;
                    flip = true;
                    timeElapsedSinceLastFlip = 0.0f;
                }
            }


            myRenderer.DrawSprite(Layer.Foreground, ref CreditsPosition, CreditHeading, ref yellow, DrawGroup.Transparent);

            // The outgoing page is the one before the current page in the cycle; Developers pairs
            // with Logo because the cycle wraps.
            CreditItem[] previousCreditItemsInCreditFlip = null;
            CreditItem[] currentCreditItemsInCreditFlip = null;
            
            switch (CurrentCreditPage)
            {
                case CreditPage.Developers:
                    previousCreditItemsInCreditFlip = CreditItemsLogo;
                    currentCreditItemsInCreditFlip = CreditItemsCore;
                    break;

                case CreditPage.SpecialThanks:
                    previousCreditItemsInCreditFlip = CreditItemsCore;
                    currentCreditItemsInCreditFlip = CreditItemsThanks;
                    break;

                case CreditPage.Music:
                    previousCreditItemsInCreditFlip = CreditItemsThanks;
                    currentCreditItemsInCreditFlip = CreditMusicThanks;
                    break;

                // Covers Logo; Count never reaches here because Draw wraps it to Developers first.
                default:
                    previousCreditItemsInCreditFlip = CreditMusicThanks;
                    currentCreditItemsInCreditFlip = CreditItemsLogo;
                    break;

            }

            // Both lists are drawn every frame with complementary alpha: at full fade-in the
            // previous page is fully transparent, and during a fade the two pages cross-dissolve.
            DrawCreditList(previousCreditItemsInCreditFlip, (byte)(255 - fadeInAlpha));
            DrawCreditList(currentCreditItemsInCreditFlip, (byte)fadeInAlpha);
        }


        /// <summary>
        /// Draws each item at its DestRect, replacing the alpha of the item's colour with the alpha
        /// shared by the list, and passes a zero origin along with the item's rotation.
        /// </summary>
        private void DrawCreditList(CreditItem[] creditItems, byte alpha)
        {
            Renderer myRenderer = Renderer.Instance;

            Vector2 PositionZero = Vector2.Zero;
            for (int i = 0; i < creditItems.Length; i++)
            {
                Color color = creditItems[i].Color;
                color.A = alpha;
                myRenderer.DrawSprite(Layer.Foreground, ref creditItems[i].DestRect, null, creditItems[i].TextImage, ref color, creditItems[i].Rotation, ref PositionZero, DrawGroup.Transparent);
            }
        }

        public override void Initialize()
        {
            GamerPresenceHelper.ChangePresenceMode(GamerPresenceMode.WatchingCredits);

            musicPlaying = false;
            delayUntilMusicPlaying = 500;

            delayUntilChampionPlaying = 900000; //15 Minutes

            // Starts every showing on the Developers page, fully visible and at the beginning of
            // its hold.
            GotFocus();
        }

        public override void Deinitialize()
        {
            // MediaPlayer is stopped only if this screen started the music, so music that the
            // credits never started isn't cut off.
            if (musicPlaying)
            {
                MediaPlayer.Stop();
            }

            if(Champion != null)
            {
                Champion.Stop();
                // Clearing Champion lets Update create a fresh instance after the delay set by the
                // next Initialize.
                Champion = null;
            }
        }

        /// <summary>
        /// Resets the page cycle to Developers, fully visible, at the start of its 3 s hold.
        /// </summary>
        public override void GotFocus()
        {
            base.GotFocus();
            fadeInAlpha = 255;
            timeElapsedSinceLastFlip = 0.0f;
            flip = true;
            CurrentCreditPage = CreditPage.Developers;
        }
    }
}
