/*
 * Game state for choosing a stage. It shows one thumbnail at a time and slides to the neighbouring
 * stage on left or right. Update reads controller input while nothing is selected and starts a
 * slide by setting a direction flag, a target index and an offset start position. Draw then
 * advances the slide each frame by cross-fading and moving the two thumbnails, and it commits the
 * new index through ResetThumbInfo when the slide time runs out. On Select, Update steps a timed
 * burning sequence through PictureState, drawn by Draw as burning images and flames. When the
 * sequence reaches TELEPORT, Update hands the chosen stage to gameplay and switches to the
 * act-loading state. In trial mode, non-free stages show paid-content sprites instead of the high
 * score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Matchem.Logic;

using MatchemRuntimeData;

using Matchem.Settings;

namespace Matchem.States
{
    // This game state shows a menu and allows stage selection.

    #region StageSelection

    internal sealed class StageSelection : GameplayLib.GameState
    {
        /// <summary>
        /// Declaration order matters: Update advances the selection sequence by incrementing this
        /// value, and Draw derives sprite steps by subtracting SelectedStep1.
        /// </summary>
        enum PictureState
        {
            NotSelected,
            ButtonPressed,
            SelectedStep1,
            SelectedStep2,
            SelectedStep3,
            SelectedStep4,
            SelectedStep5,
            TELEPORT
        }
        /// <summary>
        /// Indexes Sprites, so its order must match SpriteNames entry for entry. Count doubles as
        /// the array size and as a "no sprite" marker in Draw.
        /// </summary>
        internal enum Sprite
        {
            StageSelect,
            HighScore,
            BurningImage1,
            BurningImage2,
            BurningImage3,
            BurningImage4,
            BurningImage5,
            PictureFlame1,
            PictureFlame2,
            PictureFlame3,
            PictureFlame4,
            PictureFlame5,
            PictureFlame6,
            CompletionStar,
            PaidContents,
            Limited,

            Count
        }

        /// <summary>
        /// Also used as the divisor that scales the options sound volume in Update.
        /// </summary>
        const float max_movement_time = 100;

        //the list of stages to display
        internal List<StageDescription<Texture2D>> StageDescriptions = null;
        private int currentStageIndex = 0;

        SpriteFont Font = null;


        /// <summary>
        /// Loaded in the constructor by position, so entry i is the texture for Sprite value i.
        /// </summary>
        readonly string[] SpriteNames =  
        {
            @"sprites\TEXT\StageSelect",
            @"sprites\TEXT\Highscore",
            @"sprites\BurningImage01",
            @"sprites\BurningImage02",
            @"sprites\BurningImage03",
            @"sprites\BurningImage04",
            @"sprites\BurningImage05",
            @"sprites\StageSelect\ThumbnailFlame1",
            @"sprites\StageSelect\ThumbnailFlame2",
            @"sprites\StageSelect\ThumbnailFlame3",
            @"sprites\StageSelect\ThumbnailFlame4",
            @"sprites\StageSelect\ThumbnailFlame5",
            @"sprites\StageSelect\ThumbnailFlame6",
            @"sprites\StageSelect\CompletionStar",
            @"sprites\PaidContents",
            @"sprites\TEXT\Limited"
        };

        Texture2D[] Sprites = new Texture2D[(int)Sprite.Count] ;

        Vector2 TitlePosition = Settings.OptionsMenuScreen.OptionsPositionCenter;
        Vector2 ThumbPosition;

        /// <summary>
        /// During a slide, OldThumbPos carries the outgoing thumbnail and NewThumbPos the incoming
        /// one. Both equal ThumbPosition when idle.
        /// </summary>
        Vector2 NewThumbPos;
        Vector2 OldThumbPos;

        Vector2 StarPosition = new Vector2(500, 310);

        Color yellow = Color.Yellow;
        /// <summary>
        /// The incoming thumbnail starts fully transparent, and the outgoing one starts fully
        /// opaque.
        /// </summary>
        Color new_thumb_colour = new Color(255, 255, 255, 0);
        Color old_thumb_colour = Color.White;

        /// <summary>
        /// At most one of these is set, and only while a slide is in progress. Either flag blocks
        /// new left or right input and pauses the burning sequence.
        /// </summary>
        bool dec_stage_index = false;
        bool inc_stage_index = false;

        PictureState CurrentPictureState = PictureState.NotSelected;

        readonly int BurningFrameSpeedMilli = 100;//ms per frame

        int MilliUntilNextBurningFrame;
        Rectangle PaidContentsRect;
        Rectangle LimitedRect;


        /// <summary>
        /// Called from Draw when a slide's time runs out. It restores both positions, fades and the
        /// timer to their idle values, and only then makes nextStageIndex the displayed stage.
        /// </summary>
        private void ResetThumbInfo()    //no longer moving, set all the relevant infomation back to 0
        {
            inc_stage_index = false;
            dec_stage_index = false;
            movement_time = max_movement_time;
            OldThumbPos = ThumbPosition;
            NewThumbPos = ThumbPosition;
            new_thumb_colour = new Color(255, 255, 255, 0);
            old_thumb_colour = Color.White;

            // nextStageIndex keeps this value afterwards, which is why the left branch in Update
            // can simply decrement it.
            currentStageIndex = nextStageIndex;
        }  
        float movement_time = max_movement_time; //time to move in milliseconds
        float movement_speed = 0.3f;   //how many milliseconds needed to wait per increment
        float movement_amount = 0.25f; //how many times the movement increment will be added to the position

        Color fadeout = Color.White;
        Color fadein = Color.White;
        private int nextStageIndex;
        Vector2 vzero = new Vector2();
        Color HighColour = new Color(128, 255, 0);

        /// <summary>
        /// Loads the stage list, the font and all sprites, then derives screen positions from
        /// texture sizes. The stage list must hold at least one entry, because stage 0's thumbnail
        /// width centres the thumbnail for every stage.
        /// </summary>
        public StageSelection(Game game)
            : base(game)
        {
            StageDescriptions = game.Content.Load<List<StageDescription<Texture2D>>>("stages\\stages");

            Font = game.Content.Load<SpriteFont>(@"fonts\font");

            for (int i = 0; i < (int)Sprite.Count; ++i)
                Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);

            // Centres the title on OptionsPositionCenter by pulling it back half its width and
            // height.
            TitlePosition.X -= Sprites[(int)Sprite.StageSelect].Width / 2;
            TitlePosition.Y -= Sprites[(int)Sprite.StageSelect].Height / 2;

            ThumbPosition = Settings.StageSelectionScreen.ThumbNailPositionCenter;

            ThumbPosition.X -= this.StageDescriptions[0].ThumbNail.Width / 2;
            OldThumbPos = ThumbPosition;
            NewThumbPos = ThumbPosition;

            // The paid-content rectangle is the sprite shrunk by 20 px on each axis, centred
            // horizontally with a 10 px nudge right, and placed 66 px above screen centre.
            PaidContentsRect.Width = Sprites[(int)Sprite.PaidContents].Width-20;
            PaidContentsRect.Height = Sprites[(int)Sprite.PaidContents].Height-20;
            PaidContentsRect.X = (int)Global.ScreenCenter.X - PaidContentsRect.Width / 2 + 10;
            PaidContentsRect.Y = (int)Global.ScreenCenter.Y -66;

            LimitedRect.Width = Sprites[(int)Sprite.Limited].Width;
            LimitedRect.Height = Sprites[(int)Sprite.Limited].Height;
            LimitedRect.X = (int)Global.ScreenCenter.X - LimitedRect.Width / 2 + 10;
            // Puts the bottom edge of the Limited sprite 40 px above the paid-content rectangle's
            // bottom.
            LimitedRect.Y = PaidContentsRect.Bottom - LimitedRect.Height - 40;
        }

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


        public override void Update(GameTime gameTime)
        {

            // Scales the options volume by 100 (max_movement_time); for example, a setting of 80
            // plays at 0.8.
            float volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / max_movement_time;
            if (CurrentPictureState == PictureState.NotSelected)
            {
                ControllerLib.ControllerManager controllerManager = (ControllerLib.ControllerManager)game.Services.GetService(typeof(ControllerLib.IControllerManager));

                // Every active player is checked. A Back press returns immediately, and a later
                // player's input in the same frame can override an earlier one.
                for (int i = 0; i < controllerManager.ActivePlayerIndices.Count; ++i)
                {
                    PlayerIndex index = controllerManager.ActivePlayerIndices[i];

                    // Check back and ok buttons.
                    if (controllerManager.GetAction((int)GameAction.Back, index))
                    {
                        gameStateManager.PopStates(1);
                        ((MatchemGame)game).SoundManager.Play(FXClip.MenuBack, false, volume);
                        return;
                    }
                    else if (controllerManager.GetAction((int)GameAction.Select, index))
                    {
                        ((MatchemGame)game).SoundManager.Play(FXClip.Flame, false, volume);
                        CurrentPictureState = PictureState.ButtonPressed;
                    }
                    else if (controllerManager.GetAction((int)GameAction.Right, index) ||
                        controllerManager.GetAnalogLeftState((int)GameAction.Right, index))
                    {
                        // Ignored while a slide is running, so holding the direction starts a new
                        // slide only after the current one is committed.
                        if (!inc_stage_index && !dec_stage_index)
                        {
                            ((MatchemGame)game).SoundManager.Play(FXClip.StageFlip, false, volume);
                            inc_stage_index = true;
                            dec_stage_index = false;
                            // The incoming thumbnail starts 300 px to the right, and Draw moves
                            // both thumbnails left from there.
                            NewThumbPos.X += 300;
                            // Wraps forward: with 5 stages and index 4, the next is 0.
                            nextStageIndex = (currentStageIndex + 1) % StageDescriptions.Count;
                        }
                    }
                    else if (controllerManager.GetAction((int)GameAction.Left, index) ||
                             controllerManager.GetAnalogLeftState((int)GameAction.Left, index))
                    {
                        if (!dec_stage_index && !inc_stage_index)
                        {
                            ((MatchemGame)game).SoundManager.Play(FXClip.StageFlip, false, volume);
                            dec_stage_index = true;
                            inc_stage_index = false;
                            NewThumbPos.X -= 300;
                            // Steps back from the last committed index; from 0 it wraps to Count -
                            // 1.
                            nextStageIndex--;

                            if (nextStageIndex < 0)
                                nextStageIndex = StageDescriptions.Count - 1;
                        }
                    }
                }
            }
            else //we need to play the burning animation for the picture flame
            {
                // Runs every frame after Select, counting down toward the next sequence step.
                MilliUntilNextBurningFrame -= gameTime.ElapsedGameTime.Milliseconds;

                // Steps advance only when no slide is active and 100 ms have passed. From
                // ButtonPressed it takes six steps, about 600 ms, to reach TELEPORT.
                if (!(inc_stage_index || dec_stage_index) && MilliUntilNextBurningFrame <= 0) // only if not scrolled
                {
                    CurrentPictureState++;
                    if (CurrentPictureState == PictureState.TELEPORT)
                    {
                        ((MatchemGame)game).StateGamePlay.CurrentStage = StageDescriptions[currentStageIndex];
                        ((MatchemGame)game).StateMainMenuBackground.StopFireplaceSound();
                        gameStateManager.ChangeState(((MatchemGame)game).StateActLoading, false);
                    }

                    MilliUntilNextBurningFrame = BurningFrameSpeedMilli;
                }
            }
            
        }

        

        /// <summary>
        /// Draws the thumbnail, with or without a slide in progress, the title, the burning
        /// overlays, and then either the high score or the paid-content notice. The slide animation
        /// itself advances here, driven by frame time.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // draw all static elements

            StageDescription<Texture2D> textPack = StageDescriptions[currentStageIndex];
           
            Color halfcolor = Color.White ;
            RenderLib.Renderer Renderer = RenderLib.Renderer.Instance;

            bool usePaid = false;

            // True for the SelectedStep states. From ButtonPressed onward the completion star is
            // hidden.
            bool use_highscore = (CurrentPictureState > PictureState.ButtonPressed);

            byte a;

            GameMode mode = ((MatchemGame)game).optionsManager.Options.GameMode;
            int modeIndex = (int)mode;

            HighScore hs = ((MatchemGame)game).HighScoreManager.GetHighScoreData(textPack.PackName, mode);

            // In trial mode, stages not marked FreeContent show the paid-content sprites in place
            // of the high score.
            if (Guide.IsTrialMode && !StageDescriptions[currentStageIndex].FreeContent)
            {
                usePaid = true;
            }
            
            if (inc_stage_index || dec_stage_index)
            {
                StageDescription<Texture2D> incStageDescription = StageDescriptions[nextStageIndex];

                // movement_time falls by elapsed ms × 0.3, so a slide from 100 down to 0 lasts
                // about 333 ms.
                movement_time -= gameTime.ElapsedGameTime.Milliseconds * movement_speed;
                // Fade alpha grows with elapsed slide time; at movement_time 40, a = 153 and the
                // outgoing alpha is 102. Math.Min caps it once movement_time goes negative on the
                // last frame.
                a = (byte)Math.Min(255, ((max_movement_time - movement_time) * 255) / max_movement_time);

                byte b = (byte)(255 - a);

                old_thumb_colour.A = b;
                new_thumb_colour.A = a;

                if (inc_stage_index)
                {
                    // The offset is added to the current position each frame and grows as time
                    // passes, so the thumbnails accelerate; both move together, 300 px apart.
                    OldThumbPos.X -= (max_movement_time - movement_time) * movement_amount;
                    NewThumbPos.X -= (max_movement_time - movement_time) * movement_amount;
                }
                else if (dec_stage_index)
                {
                    OldThumbPos.X += (max_movement_time - movement_time) * movement_amount;
                    NewThumbPos.X += (max_movement_time - movement_time) * movement_amount;
                }

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref OldThumbPos, textPack.ThumbNail, ref old_thumb_colour,
                    RenderLib.DrawGroup.Transparent);

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref NewThumbPos, incStageDescription.ThumbNail, ref new_thumb_colour,
                    RenderLib.DrawGroup.Transparent);

                // Commits the slide only after this frame has drawn both thumbnails.
                if (movement_time <= 0)
                {
                    ResetThumbInfo();
                }
            }
            else
            {

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref ThumbPosition, textPack.ThumbNail, ref halfcolor,
                    RenderLib.DrawGroup.Transparent);

                // A completion star is drawn only when the player has a record for this stage and
                // mode with a non-zero Completed value.
                if (!use_highscore && hs != null && hs.Scores[modeIndex].Completed != 0)
                {

                    Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref StarPosition, Sprites[(int)Sprite.CompletionStar],
                        ref halfcolor,
                        RenderLib.DrawGroup.Transparent);
                }
            }

            Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref TitlePosition, Sprites[(int)Sprite.StageSelect], ref yellow,
                RenderLib.DrawGroup.Transparent);

            // Sprite.Count means "draw nothing" for both overlay choices.
            Sprite flame_sprite = Sprite.Count;
            Sprite sprite_to_draw = Sprite.Count;
            if (use_highscore)
            {
                // step runs from 0 at SelectedStep1 to 4 at SelectedStep5, picking BurningImage1
                // to BurningImage5 and PictureFlame1 to PictureFlame5.
                int step = (int)CurrentPictureState - (int)PictureState.SelectedStep1;

                sprite_to_draw = Sprite.BurningImage1 + step;

                if (sprite_to_draw > Sprite.BurningImage5)
                    sprite_to_draw = Sprite.BurningImage5;

                flame_sprite = Sprite.PictureFlame1 + step;

                if (flame_sprite> Sprite.PictureFlame6)
                    flame_sprite = Sprite.Count;

                
            }

            Texture2D fire_sprite;
            if (sprite_to_draw != Sprite.Count)
            {
                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref ThumbPosition, Sprites[(int)sprite_to_draw], ref halfcolor,
                        RenderLib.DrawGroup.Transparent);

                // The flame animation and its position come from the main-menu background state,
                // so the burning sequence shows that state's current fire frame.
                fire_sprite = ((MatchemGame)game).StateMainMenuBackground.GetCurrentFlameSprite();
                Vector2 flame_position = ((MatchemGame)game).StateMainMenuBackground.FlamePosition;

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref flame_position, fire_sprite, ref halfcolor,
                    RenderLib.DrawGroup.Transparent);
            }

            Vector2 pos;

            if (flame_sprite != Sprite.Count)
            {
                pos=ThumbPosition;
                // Centres the flame sprite over the burning image by subtracting half the size
                // difference. For example, with a flame 300 px wide and an image 200 px wide, the
                // flame shifts 50 px left.
                pos.Y -= ((Sprites[(int)flame_sprite].Height - Sprites[(int)sprite_to_draw].Height) / 2);
                pos.X -= ((Sprites[(int)flame_sprite].Width - Sprites[(int)sprite_to_draw].Width) / 2);

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Middle, ref pos, Sprites[(int)flame_sprite], ref halfcolor,
                    RenderLib.DrawGroup.Transparent);
            }


            // highscore

            Vector2 screenCenter = Settings.MainMenuScreen.TopMenuItemPositionCenter;
            // The high-score block sits below the top menu item by stage 0's thumbnail height plus
            // 50 px.
            screenCenter.Y += this.StageDescriptions[0].ThumbNail.Height;
            screenCenter.Y += 50;

            screenCenter.X = Settings.MainMenuScreen.TopMenuItemPositionCenter.X - Sprites[(int)Sprite.HighScore].Width / 2;
            

            if (!usePaid)
            {

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref screenCenter, Sprites[(int)Sprite.HighScore],
                    ref HighColour,
                    RenderLib.DrawGroup.Transparent);

                // With no record for this stage and mode, the line reads "Player - 0".
                string name = hs == null ? "Player" : hs.Scores[modeIndex].GamerTag;
                string highScore = hs == null ? "0" : hs.Scores[modeIndex].ScoreString;

                name += " - " + highScore;

                screenCenter.Y += 48;
                // Centres the text using its measured width at the 0.8 draw scale.
                screenCenter.X = Settings.MainMenuScreen.TopMenuItemPositionCenter.X - Font.MeasureString(name).X * 0.8f / 2f;

                Renderer.DrawText(RenderLib.Node2D.Layer.Foreground, ref screenCenter, Font, ref halfcolor, name, 0.8f, 0, ref vzero);
            }

            if (usePaid)
            {
                Renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref PaidContentsRect, Sprites[(int)Sprite.PaidContents],
                    ref halfcolor,
                    RenderLib.DrawGroup.Transparent);

                Renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref LimitedRect, Sprites[(int)Sprite.Limited],
                    ref yellow,
                    RenderLib.DrawGroup.Transparent);
            }
        }

        /// <summary>
        /// Resets the screen each time it becomes active: main-menu controller mapping, sequence
        /// back to NotSelected with a full 100 ms timer, music stopped when the game controls the
        /// media player, and the fireplace loop started. Update stops that loop at TELEPORT.
        /// </summary>
        public override void GotFocus()
        {
            base.GotFocus();
            ControllerLib.ControllerManager controllerManager = (ControllerLib.ControllerManager)game.Services.GetService(typeof(ControllerLib.IControllerManager));

            controllerManager.GamePadMap = GameControllerActions.GamePadMapMainMenu;

            CurrentPictureState = PictureState.NotSelected;
            MilliUntilNextBurningFrame = BurningFrameSpeedMilli;

            if (MediaPlayer.GameHasControl)
                MediaPlayer.Stop();

            ((MatchemGame)game).StateMainMenuBackground.StartFireplaceSound();
        }

        // screen initialize
        public override void Initialize()
        {
            MatchemGame matchemGame = (MatchemGame)game;

            // Blocks the calling thread, spinning until the game reports that main-menu content
            // has finished loading.
            while (matchemGame.GetLoadingState() < ContentLoadingState.MainMenuLoaded)
            {
            }     
        }

        public override void Deinitialize()
        {
        }
    }

    #endregion

}
