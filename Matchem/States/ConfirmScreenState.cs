/*
 * A yes/no confirmation screen pushed on top of other states. It draws the state beneath but stops
 * it updating, shows an "are you sure" title with Yes and No menu items, and lets any active
 * player move the cursor, confirm or back out. Confirming freezes input and focuses the item so it
 * flashes. After 0.3 s it plays a sound and acts: a new-game Yes pops two states and switches to
 * the chapter transition, any other Yes pops three, and No or Back pops one. The caller sets
 * questiontype before showing the screen, and Initialize puts the cursor on No.
 */
#region Using Statements
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameplayLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using ControllerLib;

using MatchemRuntimeData;
#endregion

namespace Matchem.States
{
    /// <summary>
    /// This class represents the confirmation screen state where the user answers yes or no 
    /// to a question, such as starting a new game or quitting.  The user is able to select 
    /// the answer with the input manager.
    /// </summary>
    internal sealed class ConfirmScreenState : GameState
    {
        #region Private members
        /// <summary>
        /// These values double as indices into MenuItems and as the 0 and 1 that CurrentMenuItem
        /// takes in the switch.
        /// </summary>
        private enum Sprite
        {
            Yes,
            No,
            Count,
        }

        public enum QuestionType
	    {
            NewGame,
            Quit,
            Count
	    }

        private MenuItem[] MenuItems;
        private Texture2D SpriteAYS;
        
        private Color SelectedMenuItemColour = Matchem.Settings.InGameMenuScreen.SelectedMenuItemColour;
        private Color UnselectedMenuItemColour = Matchem.Settings.InGameMenuScreen.UnselectedMenuItemColour;

        public QuestionType questiontype;

        private SpriteFont Font;
        private Vector2 TitlePos; // For the title text.
        private int CurrentMenuItem;
        #endregion
        public override bool ShouldDrawPrevious { get { return true; } }
        public override bool ShouldUpdatePrevious { get { return false; } }

        /// <summary>
        /// ElapsedTime times the 0.3 s delay after a choice is confirmed. FreezeState blocks cursor
        /// movement and the select, back and direction handling during that delay.
        /// </summary>
        private float ElapsedTime;
        private bool FreezeState;
        
        /// <summary>
        /// Initializes a new instance of the ConfirmScreenState class
        /// </summary>
        /// <param name="game">The game wrapper for the game.</param>
        public ConfirmScreenState(Game game) : base(game)
        {
            Font = game.Content.Load<SpriteFont>(@"fonts/MenuItem");

            SpriteAYS = game.Content.Load<Texture2D>(@"sprites/TEXT/Areyousure");

            Vector2 origin = Vector2.Zero;
            // The origin is the full texture size, halved below to centre the title. A 400x100
            // texture is drawn from PausePositionCenter minus (200, 50).
            origin.X = SpriteAYS.Width;
            origin.Y = SpriteAYS.Height;

            TitlePos = Matchem.Settings.InGameMenuScreen.PausePositionCenter - origin / 2;

            MenuItems = new MenuItem[(int)Sprite.Count];
            // The target is null because this state carries out the chosen action itself.
            MenuItems[(int)Sprite.Yes] = new MenuItem(game.Content.Load<Texture2D>(@"sprites/TEXT/Yes"), RenderLib.Node2D.Layer.Foreground, null);
            // Indices 0 and 1 place Yes and No in the first two rows below MenuItem's shared top
            // centre.
            MenuItems[(int)Sprite.Yes].Initialize(0);
            MenuItems[(int)Sprite.Yes].ScaleXMultiplier = 1.5f;
            MenuItems[(int)Sprite.Yes].ScaleYMultiplier = .75f;

            MenuItems[(int)Sprite.No] = new MenuItem(game.Content.Load<Texture2D>(@"sprites/TEXT/No"), RenderLib.Node2D.Layer.Foreground, null);
            MenuItems[(int)Sprite.No].Initialize(1);
            MenuItems[(int)Sprite.No].ScaleXMultiplier = 1.5f;
            MenuItems[(int)Sprite.No].ScaleYMultiplier = .75f;
            MenuItems[(int)Sprite.No].Selected = true;
        }

        /// <summary>
        /// Updates the screen's logic.
        /// </summary>
        /// <param name="gameTime">The engine's game time class.</param>
        public override void Update(GameTime gameTime)
        {
            ControllerManager ControlInput = ControllerManager.Instance;
            MatchemGame MyGame = (MatchemGame)game;
            bool UpPressed = false;
            bool DownPressed = false;

            // Converts a 0 to 100 volume to a 0 to 1 gain. 50 becomes 0.5.
            float vol = MyGame.optionsManager.Options.SoundVolume / 100.0f;


            if (FreezeState)
            {
                
                // The confirmed item keeps updating so its focused tint keeps flashing during the
                // delay.
                MenuItems[CurrentMenuItem].Update(gameTime);
             
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (ElapsedTime > .3f)
                {
                    ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, vol);
                    switch (CurrentMenuItem)
                    {
                        case 0:
                        {
                            //Yes
                            if (questiontype == QuestionType.NewGame)
                            {
                                // Pops two states at once, clears AdvanceChapter and stops the
                                // combo animation, then replaces whatever is now on top with the
                                // chapter transition.
                                gameStateManager.PopStatesImmediate(2);
                                ((MatchemGame)game).StateChapterTransition.AdvanceChapter = false;
                                ((MatchemGame)game).StateGamePlay.KillComboAnimation();
                                gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateChapterTransition);
                            }
                            else
                            {
                                gameStateManager.PopStates(3);
                            }

                            // Returns the chosen item to its unfocused resting state before the
                            // screen goes away.
                            MenuItems[CurrentMenuItem].ResetFlash();
                            ElapsedTime = 0;
                            break;
                        }
                        case 1:
                        {
                            //No
                            gameStateManager.PopStates(1);
                            MenuItems[CurrentMenuItem].ResetFlash();
                            ElapsedTime = 0;
                            break;
                        }
                    }
                }
            }
            else
            {
                MenuItems[CurrentMenuItem].Update(gameTime);

                // Input from any active player counts. Back returns at once, before later players'
                // input is read.
                for (int i = 0; i < ControlInput.ActivePlayerIndices.Count; ++i)
                {
                    PlayerIndex playerIndex = ControlInput.ActivePlayerIndices[i];

                    if (ControlInput.GetAction((int)GameAction.Back, playerIndex))
                    {
                        ((MatchemGame)game).SoundManager.Play(FXClip.MenuBack, false, vol);

                        gameStateManager.PopStates(1);
                        MenuItems[CurrentMenuItem].ResetFlash();
                        ElapsedTime = 0;

                        return;
                    }
                    if (ControlInput.GetAction((int)GameAction.Select, playerIndex))
                    {
                        if (!FreezeState)
                        {
                            FreezeState = true;
                            MenuItems[CurrentMenuItem].Focused = true;
                        }

                    }

                    // Buttons and the left stick are combined across all players. If up and down
                    // are both pressed, they cancel and the cursor does not move.
                    DownPressed |= ControlInput.GetAction((int)GameAction.Down, playerIndex);
                    UpPressed |= ControlInput.GetAction((int)GameAction.Up, playerIndex);
                    UpPressed |= ControlInput.GetAnalogLeftState((int)GameAction.Up, playerIndex);
                    DownPressed |= ControlInput.GetAnalogLeftState((int)GameAction.Down, playerIndex);
                }

                    // Handle input.
                    if (UpPressed != DownPressed && !FreezeState)
                    {
                        // Deselects and resizes the old item before the cursor moves.
                        MenuItems[CurrentMenuItem].ResetScale();
                        if (UpPressed)
                        {
                            CurrentMenuItem--;
                            if (CurrentMenuItem < 0)
                            {
                                // Moving up from Yes (0) wraps to No (1).
                                CurrentMenuItem = 1;
                            }
                        }
                        else
                        {
                            CurrentMenuItem++;
                            // Moving down from No gives 2, which becomes 0 (Yes).
                            CurrentMenuItem %= 2; // Wrap around.
                        }

                        MenuItems[CurrentMenuItem].Selected = true;
                        MyGame.SoundManager.Play(FXClip.MenuSelect, false, vol);
                    }
            }

        }

        /// <summary>
        /// Draws this state.
        /// </summary>
        /// <param name="gameTime">The engine's game time class.</param>
        public override void Draw(GameTime gameTime)
        {
            // The title sprite is always tinted yellow.
            Color stateColour = Color.Yellow;
            Renderer Renderer = Renderer.Instance;


            //--Render the menu items--

            Renderer.DrawSprite(Node2D.Layer.Foreground, ref TitlePos, SpriteAYS, ref stateColour, DrawGroup.Transparent);

            for (int i = 0; i < MenuItems.Length; i++)
            {
                // Both items are drawn. Only the selected one flashes and shows flames.
                MenuItems[i].Render(gameTime);
            }
        }

        /// <summary>
        /// Initializes the state with the "No" menu item selected.
        /// </summary>
        public override void Initialize()
        {
            // Starts every visit on No and re-enables input.
            CurrentMenuItem = 1;
            MenuItems[CurrentMenuItem].Selected = true;
            FreezeState = false;
        }

        /// <summary>
        /// De-initializes the state.
        /// </summary>
        public override void Deinitialize() { }

    }

}
