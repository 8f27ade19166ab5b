/*
 * Plays the end-of-round score tally over the frozen gameplay screen, then shows whether a new
 * high score was set. Initialize copies the mode, remaining misses or time, scores and gamer tags
 * from StateGamePlay and resets three millisecond timers, which Update runs in order. The
 * transport phase slides and scales the multiplier, score and remaining readouts toward the screen
 * centre. The calc phase drains the remaining misses or time into TotalScore at 250 points per
 * miss or per 1000 units of time, and the display phase fades in the result text. A Select or Back
 * press first skips to the end of the tally, and a later press leaves for StateEndTransition.
 */
using System;
using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using ComponentLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ControllerLib;
using Matchem;
using Matchem.Settings;
using Matchem.Logic;


namespace Matchem.States
{
    internal sealed class LostState : GameState
    {
        private SpriteFont Font;
        private Vector2 FontSize;
        private bool ScoreProcessed;
        /// <summary>
        /// Rises from 0 to 255 during the transport phase and sets the alpha of the score-breakdown
        /// block in Draw.
        /// </summary>
        private byte tranportAlpha;
        /// <summary>
        /// Rises from 0 to 255 only after the calc phase ends, and sets the alpha of the header,
        /// high-score and parting lines.
        /// </summary>
        private byte DisplayAlpha;
        private GameMode game_mode;
        /// <summary>
        /// Misses or time not yet turned into score; the calc phase lowers them toward zero, and
        /// drawScoreInfo and CalculateTimeStrings show the current value.
        /// </summary>
        private int num_tries_remaining, time_remaining;
        private Vector2 TeddyPosition = Settings.GamePlayScreen.TeddyPosition;
        private Vector2 StandPosition = Settings.GamePlayScreen.StandPosition;


        /// <summary>
        /// Phase lengths in milliseconds; Initialize copies each Start value into its running
        /// counter (CalcTime, transportTime, FinalDisplayTime), so the sequence replays on every
        /// entry.
        /// </summary>
        private int StartCalcTime = 1000;
        private int CalcTime = 1000;
        private int StartTransportTime = 1000;
        private int transportTime = 1000;
        private int FinalDisplayTime = 1000;
        private int StartDisplayTime = 1000;
        /// <summary>
        /// TextScale sizes the message lines, while Update animates ScoreScale and MultScale and
        /// Initialize resets them.
        /// </summary>
        private float TextScale = 0.8f;
        private float ScoreScale = 0.6f;
        private float MultScale = 0.5f;
        /// <summary>
        /// Text cursor that Draw resets to TextOrigin each frame and DrawStringOnNewLine moves down
        /// line by line.
        /// </summary>
        private Vector2 position = LostStateScreen.TextOrigin;

        private enum SpriteEnum
        {
            TeddyIdle = 0,
            Stand,

            Count
        }
        private Color white = Color.White;
        private int processing_time = 1000;
        /// <summary>
        /// Current draw positions of the multiplier, remaining count and score; the o-prefixed
        /// copies hold the starting positions that the transport phase interpolates away from.
        /// </summary>
        private Vector2 MultPos;
        private Vector2 RemainPos;
        private Vector2 ScorePos;
        private Vector2 oMultPos;
        private Vector2 oRemainPos;
        private Vector2 oScorePos;
        /// <summary>
        /// Chooses the congratulation text over the try-again text; Deinitialize clears it.
        /// </summary>
        public bool NewRecord = false;

        private string your_score;
        private string existing_score;
        private string your_gamertag;
        private string existing_gamertag;
        private SpriteFont sf;
        private Texture2D UnderLine;


		/// <summary>
		/// FontSize is measured once from the not-high-score message and serves as the line height
		/// for every line, whatever its text.
		/// </summary>
		public LostState(Game game)
            : base(game)
        {
            Font = game.Content.Load<SpriteFont>("fonts\\font");
            
            UnderLine = game.Content.Load<Texture2D>("sprites\\Underline");
            FontSize = Font.MeasureString(LostStateScreen.NotHighScoreMessage);
        }

        /// <summary>
        /// The gameplay screen stays drawn underneath but is not updated while this state is
        /// active.
        /// </summary>
        public override bool ShouldDrawPrevious
        {
            get { return (true); }
        }

        public override bool ShouldUpdatePrevious
        {
            get { return (false); }
        }

        public override void Update(GameTime gameTime)
        {
            ControllerManager controllerManager = (ControllerManager)(game.Services.GetService(typeof(IControllerManager)));

            // Interpolation weight: 1 at the start of a phase, falling to 0 as that phase's
            // counter runs out.
            float t=0;

            
            // Transport phase. With StartTransportTime 1000, after 250 ms transportTime is 750, t
            // is 0.75 and tranportAlpha is Lerp(255, 0, 0.75) = 63; each Lerp(target, origin, t)
            // below is still three quarters of the way toward its origin position.
            if (transportTime >= 0)
            {
                transportTime -= gameTime.ElapsedGameTime.Milliseconds;
                t = MathHelper.Max(transportTime, 0) / (StartTransportTime);
                tranportAlpha = (byte)MathHelper.Min(255, MathHelper.Lerp(255, 0, t));

                // The targets are laid out from the measured size of your_score: the score goes
                // 10.5 scaled lines below TextOrigin, the multiplier 9 and the remaining readout
                // 8, all near the horizontal centre.
                Vector2 MeasuredScore = ((MatchemGame)game).StateGamePlay.ScoreFont.MeasureString(your_score);
                
                ScorePos.X = MathHelper.Lerp(Settings.Global.CenterWidth - MeasuredScore.X / 2 * 0.6f, oScorePos.X, t);
                ScorePos.Y = MathHelper.Lerp(Settings.LostStateScreen.TextOrigin.Y + 10.5f * MeasuredScore.Y * TextScale, oScorePos.Y, t);
                ScoreScale = MathHelper.Lerp(0.8f, 0.6f, t) ;

                // In time-attack mode the remaining time heads to the exact centre; otherwise the
                // misses count is offset right by one space width at the current ScoreScale.
                if (game_mode == GameMode.TimeAttack)
                {
                    RemainPos.X = MathHelper.Lerp(Settings.Global.CenterWidth, oRemainPos.X, t);
                }
                else
                {
                    Vector2 TimeSpace = ((MatchemGame)game).StateGamePlay.ScoreFont.MeasureString(" ");
                    RemainPos.X = MathHelper.Lerp(Settings.Global.CenterWidth + TimeSpace.X * ScoreScale, oRemainPos.X, t);
                }
                RemainPos.Y = MathHelper.Lerp(Settings.LostStateScreen.TextOrigin.Y + 8 * MeasuredScore.Y * TextScale, oRemainPos.Y, t);
                MultScale = MathHelper.Lerp(0.8f, Settings.GamePlayScreen.StandardSize , t);
                MultPos.X = MathHelper.Lerp(Settings.Global.CenterWidth, oMultPos.X,t);
                MultPos.Y = MathHelper.Lerp(Settings.LostStateScreen.TextOrigin.Y + 9 * MeasuredScore.Y * TextScale, oMultPos.Y, t);

            }
            else if (CalcTime >= 0)
            {
                // Calc phase: the shown remainder is TimeLeft or NumMissesLeft scaled by t, and
                // only the drop since the last frame is added, so the bonus is paid out gradually.
                // With 4 misses left, at t 0.5 the shown count is 2, so 2 x 250 = 500 is added,
                // and at t 0 the last 2 add another 500.
                CalcTime -= gameTime.ElapsedGameTime.Milliseconds;
                t = MathHelper.Max(CalcTime, 0) / (StartCalcTime);
                int score = 0;
                
                if (t < 0)
                    t = 0;

                if (game_mode == GameMode.TimeAttack)
                {
                    
                    // Time earns 250 points per 1000 units, and each frame's addition is truncated
                    // to a whole number.
                    int time_show = (int)(((MatchemGame)game).StateGamePlay.TimeLeft * t);
                    score = (time_remaining - time_show);
                    ((MatchemGame)game).StateGamePlay.TotalScore += (uint)(score * 250.0f / 1000.0f);
                    time_remaining = time_show;

                    Vector2 MeasuredScore = ((MatchemGame)game).StateGamePlay.ScoreFont.MeasureString(((MatchemGame)game).StateGamePlay.TotalScore.ToString());
                    
                    // The score is re-centred each frame because its width grows with its digit
                    // count.
                    ScorePos.X = Settings.Global.CenterWidth - MeasuredScore.X / 2 * 0.6f;
                    
                }
                else
                {
                    int Shown = (int)(((MatchemGame)game).StateGamePlay.NumMissesLeft * t);
                    score = (num_tries_remaining - Shown);
                    ((MatchemGame)game).StateGamePlay.TotalScore += (uint)(score * 250);
                    num_tries_remaining = Shown;

                    Vector2 MeasuredScore = ((MatchemGame)game).StateGamePlay.ScoreFont.MeasureString(((MatchemGame)game).StateGamePlay.TotalScore.ToString());
                    ScorePos.X = Settings.Global.CenterWidth - MeasuredScore.X / 2 * 0.6f;
                }
            }
            else
            {
                ((MatchemGame)game).StateGamePlay.TotalScore = ((MatchemGame)game).StateGamePlay.TrueScore;

                // TotalScore has just been replaced by TrueScore, so whatever the per-frame
                // rounding left in the tally, the shown total ends on that value.
                Vector2 MeasuredScore = ((MatchemGame)game).StateGamePlay.ScoreFont.MeasureString(((MatchemGame)game).StateGamePlay.TotalScore.ToString());
                ScorePos.X = Settings.Global.CenterWidth - MeasuredScore.X / 2 * 0.6f;
                // DisplayAlpha rises as FinalDisplayTime falls. On the last step t can be
                // negative, which gives a Lerp result above 255 that Min clamps.
                if (FinalDisplayTime >= 0)
                {
                    FinalDisplayTime -= gameTime.ElapsedGameTime.Milliseconds;
                    t = (FinalDisplayTime * 1.0f / (StartDisplayTime * 1.0f));
                    DisplayAlpha = (byte)MathHelper.Min(255, MathHelper.Lerp(255, 0, t));
                }
            }
            ((MatchemGame)game).StateGamePlay.CalculateTimeStrings(time_remaining);
            // Any active pad can skip or continue.
            for (int pad = 0; pad < controllerManager.ActivePlayerIndices.Count; pad++)
            {
                PlayerIndex playerIndex = controllerManager.ActivePlayerIndices[pad];
                {
                    if (controllerManager.GetAction((int)GameAction.Select, playerIndex) ||
                        controllerManager.GetAction((int)GameAction.Back, playerIndex))
                    {
                        // The first press skips. Both counters are set to 0, which still passes
                        // the >= 0 checks, so the transport branch runs once more and then the
                        // calc branch runs with t 0, paying out all remaining misses or time in
                        // one frame. A later press, when both counters are at or below 0, leaves
                        // the state.
                        if (transportTime > 0 || CalcTime > 0)
                        {
                            transportTime = 0;
                            CalcTime = 0;
                        }
                        else
                        {
                            // The laugh only plays once content loading has reached the GameLoaded
                            // stage.
                            if (((MatchemGame)game).GetLoadingState() >= ContentLoadingState.GameLoaded)
                            {
                                ((MatchemGame)game).SoundManager.Play(FXClip.EvilLaugh, false, ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f);
                            }
                            gameStateManager.ChangeState(((MatchemGame)game).StateEndTransition, false);
                            ScoreProcessed = false;
                        }
                    }
                }
            }
        }
        

        public override void Draw(GameTime gameTime)
        {
            // This reset is needed each frame because DrawStringOnNewLine moves position by
            // reference.
            position = LostStateScreen.TextOrigin;
            if (!ScoreProcessed)
            {
                ProcessScoreAnimation(gameTime);
            }
            
            drawScoreInfo((byte)(255 - tranportAlpha));

            Color InfoColour = Color.White;
            InfoColour.A = DisplayAlpha;
            Color tint = SplashScreen.PressColour;
            // PressColour marks a new record and red marks a miss; the blocks below set the alpha
            // separately.
            if (!NewRecord)
            {
                tint = Color.Red;
            }

            tint.A = DisplayAlpha;
            Color Yellow = Color.Yellow;
            Yellow.A = DisplayAlpha;

            #region Change Text if NewRecord
            if (NewRecord)
            {
                DrawStringOnNewLine(ref position, LostStateScreen.CongratulationsMessage, ref tint, TextScale);

                DrawStringOnNewLine(ref position, LostStateScreen.NewHighScoreMessage, ref tint, TextScale);
                DrawStringOnNewLine(ref position, " ", ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, LostStateScreen.OldHighScore, ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, existing_gamertag, ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, existing_score, ref InfoColour, TextScale);

            }
            else
            {
                DrawStringOnNewLine(ref position, LostStateScreen.NotHighScoreMessage, ref tint, TextScale);
                DrawStringOnNewLine(ref position, LostStateScreen.PleaseTryagainMessage, ref tint, TextScale);
                DrawStringOnNewLine(ref position, " ", ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, LostStateScreen.ExistingHighScore, ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, existing_gamertag, ref Yellow, TextScale);
                DrawStringOnNewLine(ref position, existing_score, ref InfoColour, TextScale);
            }
            #endregion

            #region YOUR SCORE IS 250 X ??
            // The score breakdown follows the transport-phase fade rather than the later display
            // fade.
            InfoColour.A = tranportAlpha;
            tint.A = tranportAlpha;
            Yellow.A = tranportAlpha;
            
            DrawStringOnNewLine(ref position, LostStateScreen.YourScore, ref Yellow, TextScale);
            // The trailing spaces widen the measured text, so centring pushes "250 X" left of the
            // screen centre, leaving room to the right where the transport phase moves the
            // remaining count.
            DrawStringOnNewLine(ref position, "250 X             ", ref InfoColour, TextScale);
            DrawStringOnNewLine(ref position, " ", ref InfoColour, TextScale);
            DrawStringOnNewLine(ref position, " ", ref Yellow, TextScale);

            // Underline 500 pixels wide, centred on the screen at the current line; after it the
            // cursor drops one unscaled line.
            Rectangle line = Rectangle.Empty;
            line.X = (int)Settings.Global.ScreenCenter.X - 250;
            line.Y = (int)position.Y;
            line.Height = 20;
            line.Width = 500;

            Renderer.Instance.DrawSprite(Node2D.Layer.Foreground, ref line, UnderLine, ref Yellow, DrawGroup.Transparent);
            position.Y += FontSize.Y;
            #endregion


            #region Parting messages
            // The parting lines fade in together with the header text.
            InfoColour.A = DisplayAlpha;
            Yellow.A = DisplayAlpha;
            tint.A = DisplayAlpha;
            DrawStringOnNewLine(ref position, LostStateScreen.PartingMessage0, ref tint, TextScale);
            DrawStringOnNewLine(ref position, LostStateScreen.PartingMessage1, ref tint, TextScale);
            #endregion

        }

        /// <summary>
        /// Resets the phase counters and copies StateGamePlay values, so each entry replays the
        /// tally from the start.
        /// </summary>
        public override void Initialize()
        {
            ControllerManager.Instance.GamePadMap = GameControllerActions.GamePadMapMainMenu;
            transportTime = StartTransportTime;
            tranportAlpha = 0;
            CalcTime = StartCalcTime;
            DisplayAlpha = 0;
            FinalDisplayTime = StartDisplayTime;
            game_mode = ((MatchemGame)game).StateGamePlay.GameType;
            num_tries_remaining = ((MatchemGame)game).StateGamePlay.NumMissesLeft;
            time_remaining = ((MatchemGame)game).StateGamePlay.TimeLeft;
            your_score = ((MatchemGame)game).StateGamePlay.EndScore;
            sf = ((MatchemGame)game).StateGamePlay.ScoreFont;

           

            existing_score = ((MatchemGame)game).StateGamePlay.ExistingScore;
            your_gamertag = ((MatchemGame)game).StateGamePlay.PlayerGamerTag;
            existing_gamertag = ((MatchemGame)game).StateGamePlay.ExistingGamerTag;

            
            // Current and origin positions start equal, at fixed screen coordinates that are the t
            // = 1 ends of the transport interpolation.
            MultPos = new Vector2(1100, 458);
            ScorePos = new Vector2(990, 508);
            RemainPos = new Vector2(990, 508 + 80);
            oMultPos = new Vector2(1100, 458);
            oScorePos = new Vector2(990, 508);
            oRemainPos = new Vector2(990, 508 + 80);
            MultScale = 0.5f;
            // The gameplay screen's own score display is turned off while this state draws the
            // score, and Deinitialize turns it back on.
            ScoreScale = 0.6f;
            ((MatchemGame)game).StateGamePlay.DrawScore = false;
            
        }

        public override void Deinitialize()
        {
            NewRecord = false;
            ((MatchemGame)game).StateGamePlay.DrawScore = true;
        }

        
        /// <summary>
        /// Moves position down one line, FontSize.Y times scale (a measured height of 40 at scale
        /// 0.8 steps 32), then sets X to the screen centre minus half the scaled text width so the
        /// text is centred.
        /// </summary>
        public void DrawStringOnNewLine(ref Vector2 position, string text,ref Color white, float scale)
        {
            Vector2 rotation = Vector2.Zero;
            position.Y += FontSize.Y * scale;
            position.X = Matchem.Settings.Global.ScreenCenter.X - Font.MeasureString(text).X / 2 * scale;
            Renderer.Instance.DrawText(Node2D.Layer.Foreground, ref position, Font, ref white, text, scale, 0.0f, ref rotation);
        }
        

        /// <summary>
        /// Called from Draw while ScoreProcessed is false. It lowers processing_time by the frame's
        /// elapsed milliseconds and reads the mode's remaining misses or time into locals.
        /// </summary>
        public void ProcessScoreAnimation(GameTime elapsed)
        {
            processing_time = processing_time - elapsed.ElapsedGameTime.Milliseconds;

            GameMode game_mode = ((MatchemGame)game).StateGamePlay.GameType;
            if (game_mode == GameMode.Challenge)
            {
                int num_Tries_left = ((MatchemGame)game).StateGamePlay.NumMissesLeft;
               
            }
            else
            {
                int num_time_left = ((MatchemGame)game).StateGamePlay.TimeLeft;
                
            }
        }


        /// <summary>
        /// Draws the multiplier, the running TotalScore and the remaining time or misses at the
        /// positions and scales that Update animates.
        /// </summary>
        public void drawScoreInfo(byte Alpha)
        {
            Color SpriteColour = Color.White;
            SpriteColour.A = Alpha;
            
            Vector2 position = Settings.GamePlayScreen.ScoreInfoPos;
            Vector2 rotation = Vector2.Zero;
            position.X += 110;

            // The multiplier text reads ONEDIGIT at an index of at least 1, even when
            // NumConsecutiveMatches is 0.
            Renderer.Instance.DrawText(Node2D.Layer.Foreground, ref MultPos, sf, ref white, "X" + Settings.Strings.ONEDIGIT[MathHelper.Max(1, ((MatchemGame)game).StateGamePlay.NumConsecutiveMatches)], MultScale, 0.0f, ref rotation);
            position.X -= 110;
            position.Y += 25;
            position.Y += 25;
            ((MatchemGame)game).StateGamePlay.DrawNumericalValue(ref ScorePos, ((MatchemGame)game).StateGamePlay.TotalScore, ref white, ref rotation, ScoreScale);

            Vector2 time_or_tries = position;
            time_or_tries.Y += 55;
            // Time attack draws StateGamePlay's LastMin and LastSec; other modes draw the draining
            // num_tries_remaining.
            if (game_mode == GameMode.TimeAttack)
            {
                time_or_tries.Y += 25;
                ((MatchemGame)game).StateGamePlay.DrawTimeLeft(((MatchemGame)game).StateGamePlay.LastMin, ((MatchemGame)game).StateGamePlay.LastSec, ref RemainPos, ref white, ref rotation);
            }
            else
            {
                time_or_tries.Y += 25;

                ((MatchemGame)game).StateGamePlay.DrawNumMissesLeft(num_tries_remaining, ref RemainPos, ref white, ref rotation);
            }
        }
    }
}
