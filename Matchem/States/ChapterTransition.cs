/*
 * Plays a curtain transition as a state pushed over the previous state, which stays drawn but
 * isn't updated. The curtain slides down over 0.5 s and stays down for 0.5 s. It then waits until
 * gameplay reports that all avatars are loaded, slides up over 0.5 s, and the state pops itself.
 * Update advances the Transition phase using per-phase durations in TransitionTime. At the end of
 * the stable phase it starts either a new chapter or a new game, depending on the public
 * AdvanceChapter flag. Draw reads the same phase and ElapsedTime to place the curtain.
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
using AssetLib;

using ComponentLib;
using MatchemRuntimeData;
#endregion

namespace Matchem.States
{
    internal sealed class ChapterTransition : GameState
    {
        private Vector2 CurtainPosition;
        private SpriteFont Font;
        private Texture2D CurtainSprite;
        
        private int CurtainHeight;  // the height of the curtain
        private Color NoTint = Color.White;

        private float ElapsedTime;  // measures the time elapsed in the current transition state
        private enum Transition { Down, //Down/To Muddle
                                    Stable, // Stable/On Muddle
                                    WaitingAvatarLoad, //Waiting for avatars to load
                                    Up, // Up/From Muddle
                                    End}

        private Transition ChapterLoadingTransition;

        public bool AdvanceChapter;

        /// <summary>
        /// Phase durations in seconds, indexed by the Transition value. WaitingAvatarLoad and End
        /// have 0 because they end on other conditions: the avatars finishing loading, or the first
        /// frame with any elapsed time.
        /// </summary>
        private readonly float[] TransitionTime = new float[] { 0.5f, 0.5f, 0f, 0.5f, 00f };


       
        public ChapterTransition(Game game) : base(game)
        {

            CurtainSprite = game.Content.Load<Texture2D>("sprites\\titlecurtain");

            // Starts one screen height above the top; Draw recomputes Y in the Down, Stable and Up
            // phases anyway.
            CurtainPosition = new Vector2(0, -Settings.Global.ScreenDimension.Y);

            Font = game.Content.Load<SpriteFont>("fonts\\MenuItem");
            CurtainHeight = CurtainSprite.Height;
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
            

            // While waiting, ElapsedTime stays at the 0 it was reset to when Stable ended, so the
            // timer check below can't fire; only the avatar check moves the phase on to Up.
            if (ChapterLoadingTransition == Transition.WaitingAvatarLoad)
            {
                if (((MatchemGame)game).StateGamePlay.AllAvatarLoaded())
                {
                    ChapterLoadingTransition++;
                }
            }
            else
            {
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if(ElapsedTime > TransitionTime[(int)ChapterLoadingTransition])
            {
                // Leaving Stable switches to WaitingAvatarLoad and starts the chapter or game
                // while the curtain fully covers the screen.
                if (ChapterLoadingTransition == Transition.Stable)
                {
                    ChapterLoadingTransition++;
                    if (AdvanceChapter)
                    {
                        ((MatchemGame)game).StateGamePlay.StartNewChapter();
                    }
                    else
                    {
                        ((MatchemGame)game).StateGamePlay.StartNewGame();
                    }
                }
                else if (ChapterLoadingTransition == Transition.End)
                {
                    // Leaves the instance at Down, so a later run starts from the first phase.
                    ChapterLoadingTransition = Transition.Down;

                    this.gameStateManager.PopStates(1);

                    GC.Collect();
                    return;
                }
                else
                {
                    ChapterLoadingTransition++;
                }

                // Each phase's timer restarts from zero; the End branch returns before reaching
                // this line.
                ElapsedTime = 0f;
            }
        }

        public override void Draw(GameTime gameTime)
        {

            // LocalTimer is the current phase's duration; the divisions below run only in Down and
            // Up, where it is 0.5.
            float LocalTimer = TransitionTime[(int)ChapterLoadingTransition];
            // compute curtain position and color tint
            if (ChapterLoadingTransition == Transition.Stable)
            {
                CurtainPosition.Y = 0;
            }
            else if (ChapterLoadingTransition == Transition.Down)
            {
                // Moves Y linearly from -CurtainHeight to 0; with a 720-pixel curtain at 0.25 s,
                // 0.25*720/0.5 - 720 = -360, which is halfway down.
                CurtainPosition.Y = (ElapsedTime * CurtainHeight / LocalTimer) - CurtainHeight;
            }
            else if (ChapterLoadingTransition == Transition.Up)
            {
                // Moves Y from 0 to -CurtainHeight. In WaitingAvatarLoad and End no branch runs,
                // so the curtain keeps its last position: 0 while waiting, or near fully raised at
                // End.
                CurtainPosition.Y = -(ElapsedTime * CurtainHeight / LocalTimer);
            }

            // paint the curtain
            Renderer.Instance.DrawSprite(Layer.Foreground, ref CurtainPosition, CurtainSprite, ref NoTint, DrawGroup.Transparent);

        }

        public override void Initialize()
        {
        }

        public override void Deinitialize()
        {
        }
    }
}
