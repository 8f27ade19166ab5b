/*
 * Shows a pause menu over the game, which stays drawn but frozen. A full-screen mask darkens it
 * step by step under a backdrop, a title and four MenuItems. Initialize must run before Update or
 * Draw, since both index MenuItems, which only it creates. Back, or Select on Resume, pops the
 * menu at once. Select on any other item freezes input for 0.3 s while the item animates, then
 * changes to that item's Target state. For NewGame and Quit, the shared confirm screen is first
 * told which question to ask.
 */
using System.Linq;
using GameplayLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Matchem.Settings;
using MatchemRuntimeData;

namespace Matchem.States
{
    internal sealed class InGameMenuState : GameState  // Pause menu shown on top of a running game
    {
        #region Fields - Graphics

        /// <summary>
        /// The enum order is also the MenuItems order and the CurrentMenuItem value. Update casts
        /// the index to Sprite to pick the action.
        /// </summary>
        enum Sprite : int { Resume = 0, NewGame, Options, Quit, Count };
        private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];
        /// <summary>
        /// The constructor loads names in enum order up to Sprite.Count.
        /// </summary>
        readonly string[] SpriteNames = {
                                            @"sprites\TEXT\ResumeGame" ,
                                            @"sprites\TEXT\Newgame" ,
                                            @"sprites\TEXT\Gameoptions",
                                            @"sprites\TEXT\QuitGame",
                                            @"sprites\Underline",
                                            @"sprites\MenuBars"
                                            };
        
        private MenuItem[] MenuItems;
        /// <summary>
        /// This sizes MenuItems. The cursor wrap in Update uses the literals 3 and 4, so they must
        /// change together with it.
        /// </summary>
        public static int MENU_ITEMS = 4;


        int CurrentMenuItem;
        Microsoft.Xna.Framework.Graphics.SpriteFont Font;
        Microsoft.Xna.Framework.Graphics.Texture2D SpritePauseMenu;
        Microsoft.Xna.Framework.Graphics.Texture2D backdrop;
        Microsoft.Xna.Framework.Vector2 PauseMenuPos;
        Microsoft.Xna.Framework.Vector2 backdropPos;
        Color cYellow = Color.Yellow;
        Color white = Color.White;
        Color BGMaskColor = Color.Transparent;
        /// <summary>
        /// Draw raises the mask alpha by 4 per frame until it reaches 128, which takes 32 frames
        /// from 0. Since 128 is a multiple of 4, the byte lands exactly on the cap.
        /// </summary>
        byte MaxBGMaskAlpha = 128, BGMaskTransitionSpeed = 4;

        /// <summary>
        /// This is true only for the Update in which a sub-state is entered. Draw then skips the
        /// title and items.
        /// </summary>
        bool bSubMenuOpen = false;        

        Texture2D flameSprite; 
        Texture2D BlackImage; // For BG mask 
        Rectangle DestinationRect; //For BG mask

        // MenuLogic
        float ElapsedTime = 0.0f;
        /// <summary>
        /// While this is set, only the focused item animates. Cursor moves and further selects are
        /// ignored until 0.3 s pass.
        /// </summary>
        bool FreezeState = false;

        #endregion

        #region Public members
        public InGameMenuState(Game game)
            : base(game)
        {
            Font = game.Content.Load<SpriteFont>(@"fonts\MenuItem");
            SpritePauseMenu = game.Content.Load<Texture2D>(@"sprites\TEXT\Pausemenu");
            backdrop = game.Content.Load<Texture2D>(@"sprites\Backdrop");
            for (int i = 0; i < (int)Sprite.Count; ++i)
            {
                Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);
            }
            flameSprite = Helper.BlueFlameAnimation.Instance.UpdateAndGetSprite();
            Microsoft.Xna.Framework.Vector2 v1 = Microsoft.Xna.Framework.Vector2.Zero;
            //position pause in center

            v1.X = SpritePauseMenu.Width;
            v1.Y = SpritePauseMenu.Height;
            // Subtracting half the texture size centres the sprite on PausePositionCenter. A
            // 200×50 texture, for example, is offset by (100, 25).
            PauseMenuPos = InGameMenuScreen.PausePositionCenter - v1/2;
            v1.X = backdrop.Width; v1.Y = backdrop.Height;
            backdropPos = InGameMenuScreen.TopMenuItemPositionCenter - v1 / 2;
            // The centred backdrop is then moved 32 pixels down.
            backdropPos.Y += 32;


            //BG mask parameters/
            BlackImage = RenderLib.Renderer.Instance.WhiteImage;
            // The mask covers the whole screen. BGMaskColor starts transparent and Draw darkens
            // it.
            DestinationRect = new Rectangle(0, 0, (int)Matchem.Settings.Global.ScreenDimension.X, (int)Matchem.Settings.Global.ScreenDimension.Y);
 
        }

        public override bool ShouldDrawPrevious
        {
            get { return true;; }
        }

        public override bool ShouldUpdatePrevious
        {
            get { return false; }
        }

        public override void Update(GameTime gameTime)
        {
            //Update menu here
            ControllerLib.ControllerManager cm = ControllerLib.ControllerManager.Instance;
            bool bMoveCursorUp = false;
            bool bMoveCursorDown = false;

            // This is cleared every Update, so the items reappear as soon as no transition happens
            // this frame.
            bSubMenuOpen = false;


            // The option volume is divided by 100 for the sound calls, so 80 becomes 0.8.
            float soundVol = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
           
                if (FreezeState)
                {
                    // If animation is going on , only update that and do nothing else.
                   
                    MenuItems[CurrentMenuItem].Update(gameTime);
                    //MenuItems will allow updates till they are in a stable state.
                    ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Once the focus animation has run 0.3 s, the selected item's Target state is
                    // entered.
                    if (ElapsedTime > 0.3f)
                    {
                        GameState state = MenuItems[CurrentMenuItem].Target;
                        if (state != null)
                        {
                            ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, soundVol);
                           
                            // Index 1 is NewGame, 2 is Options and 3 is Quit. NewGame and Quit
                            // share one confirm screen, so questiontype is set before the change.
                            switch ((Sprite)CurrentMenuItem)
                            {
                                case Sprite.NewGame: //newgame
                                    {
                                        bSubMenuOpen = true;
                                        ((MatchemGame)game).StateConfirmScreen.questiontype = ConfirmScreenState.QuestionType.NewGame;                                        
                                        gameStateManager.ChangeState(state, false);
                                        break;
                                    }
                                case Sprite.Quit:
                                    {
                                        bSubMenuOpen = true;
                                        ((MatchemGame)game).StateConfirmScreen.questiontype = ConfirmScreenState.QuestionType.Quit; 
                                        gameStateManager.ChangeState(state, false);
                                        break;
                                    }
                                case Sprite.Options:
                                    {
                                        bSubMenuOpen = true;
                                        gameStateManager.ChangeState(state, false);
                                        break;
                                    }
                            }
                            // The menu unfreezes and resets the item and timer, so it shows a
                            // plain selected item when it is returned to.
                            FreezeState = false;
                            MenuItems[CurrentMenuItem].ResetFlash();
                            MenuItems[CurrentMenuItem].Selected = true;
                            ElapsedTime = 0.0f;
                        }
                    }
                }
                else
                {
                    MenuItems[CurrentMenuItem].Update(gameTime);
                    // Get corresponding items from The input manager.s
                    for (int i = 0; i < cm.ActivePlayerIndices.Count; ++i)
                    {
                        // Input from every active player's controller is checked. Cursor requests
                        // are ORed across players.
                        PlayerIndex pIndex = cm.ActivePlayerIndices[i];
                        // Now proceed as usual
                        if (cm.GetAction((int)GameAction.Back, pIndex) == true)
                        {
                            ((MatchemGame)game).SoundManager.Play(FXClip.MenuBack, false, soundVol);
                            // Back closes the menu, resets the item and returns, so no other input
                            // is handled this frame.
                            gameStateManager.PopStates(1);
                            MenuItems[CurrentMenuItem].ResetFlash();
                            MenuItems[CurrentMenuItem].Selected = true;
                            ElapsedTime = 0.0f;
                            return;
                        }
                        if (cm.GetAction((int)GameAction.Select, pIndex) == true && FreezeState == false)
                        {
                            // Resume (index 0) has a null Target. It closes the menu at once, with
                            // no freeze animation.
                            if (CurrentMenuItem == 0)
                            {
                                gameStateManager.PopStates(1);
                                MenuItems[CurrentMenuItem].ResetFlash();
                                MenuItems[CurrentMenuItem].Selected = true;
                                ElapsedTime = 0.0f;
                                return;

                            }
                            FreezeState = true;
                            MenuItems[CurrentMenuItem].Focused = true;
                        }
                        // Analog stick and digital input are combined, so either one moves the
                        // cursor.
                        bMoveCursorDown |= cm.GetAnalogLeftState((int)GameAction.Down, pIndex);
                        bMoveCursorUp |= cm.GetAnalogLeftState((int)GameAction.Up, pIndex);

                        bMoveCursorUp |= cm.GetAction((int)GameAction.Up, pIndex);
                        bMoveCursorDown |= cm.GetAction((int)GameAction.Down, pIndex);
                    }

                        // Up and down together cancel out, and nothing moves.
                        if (bMoveCursorUp != bMoveCursorDown && !FreezeState)
                        {
                            MenuItems[CurrentMenuItem].ResetScale();
                            if (bMoveCursorUp)
                            {
                                // The cursor wraps: up from 0 goes to 3, and down from 3 gives (3
                                // + 1) % 4 = 0.
                                --CurrentMenuItem;
                                if (CurrentMenuItem < 0)
                                    CurrentMenuItem = 3;
                            }
                            else
                            {
                                CurrentMenuItem = (CurrentMenuItem + 1) % 4;

                            }
                            MenuItems[CurrentMenuItem].Selected = true;
                            ((MatchemGame)game).SoundManager.Play(FXClip.MenuSelect, false, soundVol);
                        }
                }

        }

        /// <summary>
        /// Draw also advances the mask fade, so the fade speed follows the frame rate.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            RenderLib.Renderer renderer = RenderLib.Renderer.Instance;
            // The mask is drawn first, so it darkens the previous state but not the backdrop or
            // the items.
            renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref DestinationRect, BlackImage, ref BGMaskColor, RenderLib.DrawGroup.Transparent);

            renderer.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref backdropPos, backdrop, ref white, RenderLib.DrawGroup.Transparent);

            //Draw the stuff
            if (bSubMenuOpen == false)
            {//if submenu not open draw these items
                RenderLib.Renderer.Instance.DrawSprite(RenderLib.Node2D.Layer.Foreground, ref PauseMenuPos, SpritePauseMenu, ref cYellow, RenderLib.DrawGroup.Transparent);
                for (int i = 0; i < MenuItems.Length; ++i)
                    MenuItems[i].Render(gameTime);
            }

            //smooth blend
            if (BGMaskColor.A < MaxBGMaskAlpha)
            {
                BGMaskColor.A += BGMaskTransitionSpeed;
            }
            

        }

       
        #endregion

        public override void GotFocus()
        {
            base.GotFocus();
            GameplayLib.GamerPresenceHelper.ChangePresenceMode(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.AtMenu);
        }

        public override void Initialize()
        {
            // Each time the menu opens, this sets presence, switches the controller map to the
            // menu layout, restarts the mask fade from 0 and rebuilds the four items.
            GotFocus();
            ControllerLib.ControllerManager cm = ControllerLib.ControllerManager.Instance;
            cm.GamePadMap = GameControllerActions.GamePadMapMainMenu;
            BGMaskColor.A = 0;
            MenuItems = new MenuItem[MENU_ITEMS];
            // Resume gets a null target. Update handles it directly instead of changing state.
            MenuItems[0] = new MenuItem(Sprites[(int)Sprite.Resume], RenderLib.Node2D.Layer.Foreground, null);
            MenuItems[0].Initialize(0);
            MenuItems[1] = new MenuItem(Sprites[(int)Sprite.NewGame], RenderLib.Node2D.Layer.Foreground, ((MatchemGame)game).StateConfirmScreen);
            MenuItems[1].Initialize(1);
            MenuItems[2] = new MenuItem(Sprites[(int)Sprite.Options], RenderLib.Node2D.Layer.Foreground, ((MatchemGame)game).StateOptionsMenu);
            MenuItems[2].Initialize(2);
            MenuItems[3] = new MenuItem(Sprites[(int)Sprite.Quit], RenderLib.Node2D.Layer.Foreground, ((MatchemGame)game).StateConfirmScreen);
            MenuItems[3].Initialize(3);
            // The cursor always starts on Resume.
            MenuItems[0].Selected = true;
            CurrentMenuItem = 0;
           
        }

        public override void Deinitialize()
        {
        }

    }
}
