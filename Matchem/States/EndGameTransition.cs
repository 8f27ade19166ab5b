/*
 * Fades a full-screen black mask and a sprite in over the frozen previous state, holds them, fades
 * them out, then removes itself. Update steps through the Transition phases using the durations in
 * TransitionTime. On entering Stable it sets a flag, so the next Update pops three states and
 * switches to the game's StateEndTransition while the mask is opaque. Draw turns the time spent in
 * the current phase into the alpha of both colours.
 */
using System;
using System.Linq;
using GameplayLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Matchem.Settings;
using MatchemRuntimeData;

namespace Matchem.States
{
    internal sealed class EndGameTransition : GameState  // Handles the transition after the user has completed the game.
    {
        // guarantees the order of listings
        enum Transition : int {FadeIn, Stable, Fadeout, End }
        /// <summary>
        /// Phase durations in seconds, indexed by Transition. End has zero, so it lasts only the 25
        /// ms margin before the state pops itself.
        /// </summary>
        readonly float[] TransitionTime = { 0.5f , 2f, 0.5f, 0f };
        #region Fields - Graphics

        Color BGMaskColor = Color.Black;
        
        Texture2D TeddySprite;
        Vector2 TeddyPosition = ActLoadingScreen.TeddyPosition;
        Color TeddyMaskColor = Color.White;
        Texture2D BlackImage; // For BG mask 

        Rectangle DestinationRect; //For BG mask

        float ElapsedTime = 0.0f;
        Transition TransitionState = Transition.FadeIn;

        bool pop_next_frame = false;
        #endregion

        #region Public members
        public EndGameTransition(Game game)
            : base(game)
        {
            // The white texture is tinted by BGMaskColor, which is black, to give a black
            // full-screen mask.
            BlackImage = RenderLib.Renderer.Instance.WhiteImage;
            DestinationRect.X = 0; DestinationRect.Y = 0; DestinationRect.Width = (int)Matchem.Settings.Global.ScreenDimension.X;
            DestinationRect.Height = (int)Matchem.Settings.Global.ScreenDimension.Y;

            TeddySprite = game.Content.Load<Texture2D>(@"sprites\Loadingicon");

        }

        public override bool ShouldDrawPrevious
        {
            get { return true; }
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
            ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The swap waits one Update after Stable is reached, so at least one frame with the
            // mask at full alpha is drawn before the states underneath change.
            if (pop_next_frame)
            {
                gameStateManager.PopStatesImmediate(3);
                gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateEndTransition);
                pop_next_frame = false;
            }

            // A phase ends once its duration plus 25 ms has passed: FadeIn ends when ElapsedTime
            // exceeds 0.525 s.
            if (ElapsedTime > TransitionTime[(int)TransitionState] + 0.025f)//add 25 msec time frame
            {

                if (TransitionState == Transition.End)
                {
                    // Rewinding to FadeIn lets the same instance run again if it is pushed later.
                    TransitionState = Transition.FadeIn;//really should be called start.
                    gameStateManager.PopStatesImmediate(1);
                }
                else
                {
                    ++TransitionState;

                    if (TransitionState == Transition.Stable)
                    {
                        pop_next_frame = true;
                    }
                    ElapsedTime = 0.0f;
                }
                              
            }

        }

        public override void Draw(GameTime gameTime)
        {
            //Calculate the alpha
            float transitiontime = TransitionTime[(int)TransitionState];

            // The alpha grows in proportion to elapsed time and is capped at 255. For example,
            // 0.25 s into a 0.5 s fade gives 0.25 × 510 = 127.5, stored as 127. A zero-length
            // phase gives 0, which avoids a division by zero.
            byte Alpha =  transitiontime == 0 ? (byte)0 :  (byte)Math.Min(255, ElapsedTime*(255/ transitiontime));
            // Fadeout uses the complement, so 0.25 s into it gives 255 − 127 = 128.
            byte inverseAlpha = (byte)(255 - Alpha);

            if (TransitionState == Transition.End)
            {
                BGMaskColor.A = 0;
                TeddyMaskColor.A = 0;
            }
            else if (TransitionState == Transition.FadeIn)
            {
                BGMaskColor.A = Alpha;
                TeddyMaskColor.A = Alpha;
            }
            else if (TransitionState == Transition.Fadeout)
            {
                BGMaskColor.A = inverseAlpha;
                TeddyMaskColor.A = inverseAlpha;
            }
            else  //stable
            {
                BGMaskColor.A = 255;
                TeddyMaskColor.A = 255;
            }

            //draw bg mask
            RenderLib.Renderer renderer = RenderLib.Renderer.Instance;
            renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref DestinationRect, BlackImage, ref BGMaskColor, RenderLib.DrawGroup.Transparent);
            //draw teddy mask
            renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref TeddyPosition, TeddySprite, ref TeddyMaskColor, RenderLib.DrawGroup.Transparent);

        }


        #endregion

        public override void Initialize()
        {
            
        }

        public override void Deinitialize()
        {
 
        }

    }
}
