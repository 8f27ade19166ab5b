/*
 * Runs the press-start screen. It pulses the prompt's alpha until Start is pressed on any of four
 * gamepads, then registers that controller, opens the sign-in guide for unsigned active
 * controllers, and obtains a storage device through the game's StorageDeviceManager. Once a device
 * is acquired or the selector is cancelled, it removes its handlers, plays a menu sound and starts
 * a timed transition that fades the prompt out and shows three zoom background frames. Update
 * drives both the storage steps and the transition, and Draw picks what to render from the current
 * transition, with the title sprite on top every frame. When the last step times out, the state
 * manager switches to the main menu background and then to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SystemLib;
using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using AssetLib;
using ControllerLib;

namespace Matchem.States
{
    internal sealed class SplashScreenState : GameState
    {
        /// <summary>
        /// Indexes both Sprites and SpriteNames, so its order must match SpriteNames, and Count
        /// sizes the array.
        /// </summary>
        internal enum Sprite
        {
            MainMenuBGzoom01,
            MainMenuBGzoom02,
            MainMenuBGzoom03,
            AvatarHunter,
            Count
        }

        /// <summary>
        /// Update advances these steps one way only; the storageStep++ from StorageAcquired depends
        /// on Done coming directly after it.
        /// </summary>
        enum StorageStep
        {
            NotStarted,
            NeedSignin,
            StorageRequested,
            StorageAcquired,

            Done
        }

        /// <summary>
        /// Each phase indexes TransitionTime for its length in seconds, and Update steps through
        /// them in declaration order, so this order must match TransitionTime.
        /// </summary>
        enum Transition
        {
            Stable,
            FadeOut,
            ZoomIn1,
            ZoomIn2,
            ZoomIn3,
            End
        }

        Texture2D SpritePress;
        
        Vector2 PressPosition;
        Rectangle PressRec;
        /// <summary>
        /// Draw changes this colour's alpha in place each Stable frame, so the pulse carries over
        /// from frame to frame.
        /// </summary>
        Color PressColour = Settings.SplashScreen.PressColour;
        SpriteFont Font;
        Vector2 MatchemPosition;

        StorageStep storageStep = StorageStep.NotStarted;
        Transition SplashScreenTransition = Transition.Stable;

        /// <summary>
        /// Seconds per phase. Stable is 0 but never advances on its own. End is 0, so the screen
        /// closes on the first frame that has any elapsed time. FadeOut lasts 0.5 s and each zoom
        /// frame lasts 0.08 s.
        /// </summary>
        float[] TransitionTime = { 0, 0.5f, 0.08f, 0.08f, 0.08f, 0 };
        float ElapsedTime = 0;
        Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];

        string[] SpriteNames = {
			"sprites\\MainMenuBGzoom01",
            "sprites\\MainMenuBGzoom02",
            "sprites\\MainMenuBGzoom03",
			"sprites\\TEXT\\AvatarHunter"
		};

        Random rand = new Random();
        /// <summary>
        /// Alpha change per second for the prompt pulse: going from 255 to 0 takes 255 / 382.5,
        /// about 0.67 s. Draw flips the sign at each limit.
        /// </summary>
        float AlphaAnimSpeed = -382.5f;
        Vector2 zero = Vector2.Zero;
        Color notint = Color.White, 
            fadeout = Color.White, 
            fadein = Color.White;

        public override bool ShouldDrawPrevious
        {
            get               
            { 
                return true; 
            }
        }

        public override bool ShouldUpdatePrevious
        {
            get         
            { 
                return false; 
            }
        }

        public SplashScreenState(Game game)
            : base(game)
        {          
            Font = game.Content.Load<SpriteFont>("fonts\\MenuItem");

            SpritePress = game.Content.Load<Texture2D>("sprites\\TEXT\\Pressstart");
          
            // The prompt is drawn at two thirds of its texture size and centred on the configured
            // point; e.g. a 300x90 texture gives a 200x60 rectangle shifted up-left by (100, 30).
            Vector2 recsize = new Vector2((int)(SpritePress.Width / 1.5f),
                (int)(SpritePress.Height / 1.5f));
            PressPosition = Settings.SplashScreen.PressPositionCenter - (recsize / 2);

            PressRec = new Rectangle();
            PressRec.X = (int)PressPosition.X;
            PressRec.Y = (int)PressPosition.Y;
            PressRec.Width = (int)(SpritePress.Width / 1.5f);
            PressRec.Height = (int)(SpritePress.Height / 1.5f);

            for (int i = 0; i < (int)Sprite.Count; ++i)
            {
                Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);              
            }

            MatchemPosition = Settings.SplashScreen.MatchemPositionCenter;
            // Moves from the configured centre to the top-left corner by half the title sprite's
            // size.
            MatchemPosition.X -= Sprites[(int)Sprite.AvatarHunter].Width / 2;
            MatchemPosition.Y -= Sprites[(int)Sprite.AvatarHunter].Height / 2;
        }

        public override void Update(GameTime gameTime)
        {
            // Volume stays 0 until the options manager exists; SoundVolume is divided by 100, so
            // 100 maps to 1.0.
            float volume = 0f;
            if(((MatchemGame)game).optionsManager != null)
            {
                volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
            }

            // The input and storage steps run only while the guide is closed and the game is
            // active; the transition timer below runs regardless.
            if (Guide.IsVisible == false && game.IsActive == true)
            {
                if (storageStep == StorageStep.NotStarted)
                {
                    // Registers the first of players One to Four whose Start is pressed, and break
                    // keeps any other controller from being registered in the same frame.
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                    {
                        GamePadButtons buttons = GamePad.GetState(i).Buttons;
                        if (buttons.Start == ButtonState.Pressed)
                        {
                            ControllerManager.Instance.RegisterController(i);

                            storageStep = StorageStep.NeedSignin;
                            break;
                        }
                    }
                }

                // This is a separate if, not an else-if, so it runs in the same frame that Start
                // was seen. It runs only once, because it always moves on to StorageRequested or
                // StorageAcquired.
                if (storageStep == StorageStep.NeedSignin)
                {
                    ControllerManager controllerMgr = ControllerManager.Instance;
                    int countUnsignedControllers = 0;

                    // Find at least 1 active controller that is not signed-in.
                    // Silly guys like to connect Controller No.4 when there are less than 4 players.
                    // The system will attempt to assign that controller to the guide to sign-in, and it will crash.
                    // So we detect such controller that is not active and not yet signed-in, and guide do the sign-in for that controller.
                    for (int i = 0; i < controllerMgr.ActivePlayerIndices.Count; ++i)
                    {
                        PlayerIndex playerIdx = controllerMgr.ActivePlayerIndices[i];
                        SignedInGamer gamer = Gamer.SignedInGamers[playerIdx];

                        if (gamer == null)
                        {
                            ++countUnsignedControllers;
                        }
                    }

                    if (countUnsignedControllers > 0)
                    {
                        // If we have controller 4 connected while other 3 are turned off,
                        // It will break there since indicating 3 means 3.
                        // That's why we indicates 3 -> 4
                        if (countUnsignedControllers == 3)
                        { 
                            ++countUnsignedControllers;
                        }

                        // Opens the sign-in guide with one pane per counted controller, not
                        // limited to online profiles.
                        Guide.ShowSignIn(countUnsignedControllers, false);
                    }

                    StorageDeviceManager storageMgr = ((MatchemGame)game).StorageDeviceManager;
                    // With no device yet, both selection and cancellation are routed to
                    // StorageDeviceSelected, so either outcome leads to StorageAcquired.
                    if (storageMgr.Device == null)
                    {
                        // no storage yet, go fish
                        ((MatchemGame)game).StorageDeviceManager.DeviceSelected += new
                            EventHandler(StorageDeviceSelected);
                        ((MatchemGame)game).StorageDeviceManager.DeviceSelectorCanceled += new
                            EventHandler<StorageDeviceEventArgs>(StorageDeviceSelected);
                        ((MatchemGame)game).StorageDeviceManager.PromptForDevice();
                        // Update never leaves StorageRequested by itself; only the event handler
                        // moves it on.
                        storageStep = StorageStep.StorageRequested;
                    }
                    else
                    {
                        storageStep = StorageStep.StorageAcquired;
                    }
                }
                else if (storageStep == StorageStep.StorageAcquired)
                {
                    ((MatchemGame)game).StorageDeviceManager.DeviceSelected
                        -= new EventHandler(StorageDeviceSelected);
                    ((MatchemGame)game).StorageDeviceManager.DeviceSelectorCanceled
                        -= new EventHandler<StorageDeviceEventArgs>(StorageDeviceSelected);

                    ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, volume);

                    // Moves to Done so this block runs once. When a device already existed the
                    // handlers were never added, and removing them then has no effect.
                    storageStep++;
                    SplashScreenTransition = Transition.FadeOut;
                }
            }

            ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // In Stable this only resets the timer each frame, because leaving Stable is done by
            // the storage flow above.
            if (ElapsedTime > TransitionTime[(int)SplashScreenTransition])
            {
              
                // End's length is 0 s, so this fires on the first update after ZoomIn3 expires
                // that has any elapsed time.
                if (SplashScreenTransition == Transition.End)
                {
                    // Background first
                    gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateMainMenuBackground);
                    // Then add main menu state
                    gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateMainMenu);
                    return;
                }
                else
                {
                    // Each expired phase other than Stable steps to the next enum value, and the
                    // timer restarts at 0 for it.
                    if (SplashScreenTransition != Transition.Stable)
                    {
                        SplashScreenTransition++;
                    }
                    ElapsedTime = 0;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {    
            float time = TransitionTime[(int)SplashScreenTransition]; 
            // Scales the fraction of the current phase that has passed to 0-255; e.g. 0.25 s into
            // the 0.5 s fade gives 127. Phases with a length of 0 use 0.
            byte alpha = (time > 0) ? (byte)((ElapsedTime * 255) / time) : (byte)0;
            Renderer renderer = Renderer.Instance;

            switch (SplashScreenTransition)
            {
                case Transition.ZoomIn1:
                {
                    renderer.DrawSprite(Node2D.Layer.Foreground, ref zero,
                        Sprites[(int)Sprite.MainMenuBGzoom01], ref notint, DrawGroup.Transparent);
                }break;

                case Transition.ZoomIn2:
                {
                    renderer.DrawSprite(Node2D.Layer.Foreground, ref zero,
                        Sprites[(int)Sprite.MainMenuBGzoom02], ref notint, DrawGroup.Transparent);
                }
                break;

                case Transition.ZoomIn3:
                // End shares the last zoom frame, so that image stays until the state changes.
                case Transition.End:
                {
                    renderer.DrawSprite(Node2D.Layer.Foreground, ref zero,
                        Sprites[(int)Sprite.MainMenuBGzoom03], ref notint, DrawGroup.Transparent);
                }
                break;

                case Transition.Stable:
                {
                    // Moves the alpha by speed times frame seconds and bounces it between 0 and
                    // 255, clamping and reversing direction at each bound.
                    float newAlpha = (float)(PressColour.A + AlphaAnimSpeed * gameTime.ElapsedGameTime.TotalSeconds);
                    if (newAlpha > 255)
                    {
                        AlphaAnimSpeed = -Math.Abs(AlphaAnimSpeed);
                        newAlpha = 255;
                    }
                    else if (newAlpha < 0)
                    {
                        AlphaAnimSpeed = Math.Abs(AlphaAnimSpeed);
                        newAlpha = 0;
                    }
                    PressColour.A = (byte)newAlpha;

                    renderer.DrawSprite(Node2D.Layer.Foreground, ref PressRec,
                            SpritePress, ref PressColour, DrawGroup.Transparent);
                }
                break;

                case Transition.FadeOut:
                {
                    fadeout = PressColour;
                    // Scales the alpha that was frozen when the fade began down to 0 over the
                    // fade; e.g. alpha 200 at step 127 gives 200 * 128 / 255 = 100.
                    fadeout.A = (byte)(PressColour.A * (255 - alpha) / 255);
                    renderer.DrawSprite(Node2D.Layer.Foreground, ref PressRec,
                            SpritePress, ref fadeout, DrawGroup.Transparent);
                }
                break;
            }
            // The title sprite is drawn after the phase-specific sprite in every phase.
            renderer.DrawSprite(Node2D.Layer.Foreground, ref MatchemPosition,
                            Sprites[(int)Sprite.AvatarHunter], ref notint, DrawGroup.Transparent);
        }

        public override void Initialize()
        {
            // Starts from the same reset as regaining focus.
            GotFocus();
        }

        public override void GotFocus()
        {
            // Because of this reset, returning to this screen needs a new Start press and a new
            // pass through sign-in and storage.
            storageStep = StorageStep.NotStarted;
            SplashScreenTransition = Transition.Stable;
        }

        public override void Deinitialize()
        {
        }

        /// <summary>
        /// Handles both DeviceSelected and DeviceSelectorCanceled, so a cancelled selector also
        /// counts as acquired and the screen moves on without a device.
        /// </summary>
        public void StorageDeviceSelected(Object sender, EventArgs args)
        {
            storageStep = StorageStep.StorageAcquired;
        }
    }
}
