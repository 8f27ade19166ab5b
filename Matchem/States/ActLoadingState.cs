/*
 * Overlay state, drawn over the states beneath it, that fades in a black cover and a loading
 * sprite. It then has the gameplay state load its stage, waits until gameplay reports all avatars
 * loaded, fades out and pops itself. Update steps through the five Transition values using
 * durations from TransitionTime, and Draw turns the current step and elapsed time into both
 * sprites' alpha.
 */
#region using...

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Matchem.Settings;

using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using Matchem;

#endregion

namespace Matchem.States
{
    #region ActLoading

    /// <summary>
    /// Handles loading a new act, and showing the teddy
    /// </summary>
    sealed class ActLoadingState : GameState
    {
        #region Members
        Texture2D               TeddySprite;
        /// <summary>
        /// Holds the renderer's white image; tinting it with BGMaskColor, which is black, gives the
        /// black full-screen cover.
        /// </summary>
        Texture2D               BlackImage;

        Rectangle               DestinationRect;

        float                   ElapsedTime;
        Transition              ActLoadingTransition;
        /// <summary>
        /// Seconds per step, indexed by Transition, so the five entries must stay in enum order;
        /// zero-length steps still last just over the 0.025 second margin added in Update.
        /// </summary>
        readonly float[]        TransitionTime = { 0.5f, 0.0f, 0.0f, 0.5f, 0.0f };
        /// <summary>
        /// Set when the stage loads and handled on the next Update, so the state stack is
        /// rearranged one frame after loading.
        /// </summary>
        bool pop_next_frame;
        Color 
                BGMaskColor = Color.Black,
                TeddyMaskColor = Color.White;
        Vector2 TeddyPosition = ActLoadingScreen.TeddyPosition;

        private enum Transition { FadeIn = 0, Stable, WaitForAllAvatarLoaded, Fadeout, End, }
        #endregion
        #region Constructor
        /////////////////////////////////////////////////////////////////////////////////////
        // Time to load stuffs
        /////////////////////////////////////////////////////////////////////////////////////
        public ActLoadingState(Game game) :
             base(game)
        {
            BlackImage = Renderer.Instance.WhiteImage; // There exists a white image maintained by our render system.
            DestinationRect = new Rectangle(0, 0, (int)Global.ScreenDimension.X, (int)Global.ScreenDimension.Y);
            TeddySprite = game.Content.Load<Texture2D>("sprites\\Loadingicon");
        }
        #endregion

        #region GameState: Property Modifiers

        // We're gonna draw others...
        public override bool ShouldDrawPrevious { get { return true; } }

        // Don't update others as well...
        public override bool ShouldUpdatePrevious { get { return false; } }

        #endregion

        public override void Update(GameTime gameTime)
        {
            // While waiting, elapsed time stays at the zero it was reset to, so only
            // AllAvatarLoaded can move the state on.
            if(ActLoadingTransition == Transition.WaitForAllAvatarLoaded )
            { 
                if( ((MatchemGame)game).StateGamePlay.AllAvatarLoaded() )
                    ActLoadingTransition = Transition.Fadeout;
            }
            else
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (pop_next_frame)
            {
                // Pops this state, then sets the gameplay state and this loading state again, in
                // that order, so the loading overlay is the last one set.
                gameStateManager.PopStatesImmediate(1);
                gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateGamePlay);
                gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateActLoading);
                pop_next_frame = false;
            }

            // The 0.025 second margin makes each timed step last at least that long, so Stable and
            // End each show for a frame or two.
            if (ElapsedTime > TransitionTime[(int)ActLoadingTransition] + 0.025f)
            {
                if (ActLoadingTransition == Transition.End)
                {
                    ActLoadingTransition = Transition.FadeIn;
                    // Clear this state when reach the end!
                    gameStateManager.PopStatesImmediate(1);
                    return;
                }
                else
                {
                    ActLoadingTransition += 1;
                    if (ActLoadingTransition == Transition.Stable)
                    {
                        pop_next_frame = true;
                        ((MatchemGame)game).StateGamePlay.LoadStageData();
                        ((MatchemGame)game).StateGamePlay.CacheValidAvatars();
                    }
                }
                ElapsedTime = 0.0f;
            }
        }

        public override void Draw(GameTime gameTime)
        {

            // Calculate curve fade value for background and teddy...

            float transTime = TransitionTime[(int)ActLoadingTransition];
            // Calc alpha...
            byte alpha_fadein = transTime > 0 ? (byte)System.Math.Min(255, ElapsedTime * 255 / transTime) : (byte)0;
            // Fade-in alpha is elapsed time over the step length, capped at 255 because a step
            // runs 0.025 s past its length; a zero-length step gives 0. At 0.25 s of a 0.5 s fade
            // it is 127, and the fade-out alpha is then 128.
            byte alpha_fadeout = (byte)(255 - alpha_fadein);

            Renderer renderer = Renderer.Instance;

            // Stable and WaitForAllAvatarLoaded fall to the default and stay fully opaque; End
            // makes both sprites fully transparent for its last brief frames.
            switch (ActLoadingTransition)
            {
                case Transition.End:
                    BGMaskColor.A = 0;
                    TeddyMaskColor.A = 0;
                    break;

                case Transition.FadeIn:
                    BGMaskColor.A = alpha_fadein;
                    TeddyMaskColor.A = alpha_fadein;
                    break;

                case Transition.Fadeout:
                    BGMaskColor.A = alpha_fadeout;
                    TeddyMaskColor.A = alpha_fadeout;
                    break;

                default:
                    BGMaskColor.A = 255;
                    TeddyMaskColor.A = 255;
                    break;
            }

            renderer.DrawSprite(Node2D.Layer.Foreground, ref DestinationRect, BlackImage, ref BGMaskColor, DrawGroup.Transparent);
            renderer.DrawSprite(Node2D.Layer.Foreground, ref TeddyPosition, TeddySprite, ref TeddyMaskColor, DrawGroup.Transparent);
        }

        public override void Initialize() { }

        public override void Deinitialize() { }
    }
    #endregion
}
