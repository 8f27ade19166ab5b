/*
 * Presents a two-entry game-mode menu over the state beneath it. Active players move the highlight
 * with up/down or the left stick. On Select the chosen item flashes briefly, its index is saved as
 * the options' GameMode, and the menu switches to that item's target state. The constructor loads
 * sprites and computes positions. Initialize then builds MenuItems and calls GotFocus, which
 * restores the highlight from the saved GameMode, so the items must exist first. Update runs in
 * two phases governed by FreezeState: input handling, then a 0.3 s wait that ends in the state
 * change.
 */
#region ================== namespace references
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Matchem.Settings;
using Matchem.Logic;
using GameplayLib;
using RenderLib;
using MatchemRuntimeData;
using ControllerLib;
using RenderLib.Node2D;
using AssetLib;
#endregion

namespace Matchem.States 
{
	internal sealed class GameModeSelection : GameState
	{
		//define contant for menu counts
		public static int MENU_ITEMS = 2;
		#region ============= FIELDS
		/// <summary>
		/// Indexes into Sprites; the order must match SpriteNames, since the constructor loads
		/// Sprites[i] from SpriteNames[i] for every i below Count.
		/// </summary>
		internal enum Sprite
		{
			GameMode = 0,
			TimeAttack,
			Challenge,
			PaidContents,
			Count
		}
		
		Color SelectedMenuItemColour = Matchem.Settings.MainMenuScreen.SelectedMenuItemColour;
		Color UnselectedMenuItemColour = Matchem.Settings.MainMenuScreen.UnselectedMenuItemColour;
		Color yellow = Color.Yellow;
		
		Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];
		//define paths to sprites
		readonly string[] SpriteNames =
		{   "sprites\\TEXT\\GameModes",
			"sprites\\TEXT\\TimeAttack",
			"sprites\\TEXT\\Challenge",
			"sprites\\PaidContents"
		};
		/// <summary>
		/// Top-left corner that centres the title sprite on MainMenuScreen.MatchemPositionCenter,
		/// computed once in the constructor.
		/// </summary>
		Vector2 TitlePosition;
		Vector2 zero = Vector2.Zero;
        Color notint = Color.White;
        
		Vector2 PaidContentsPosition;
		
		/// <summary>
		/// Indexed by GameMode value, so CurrentMenuItem doubles as the GameMode saved when an item
		/// is confirmed.
		/// </summary>
		MenuItem[] MenuItems;
		int CurrentMenuItem;

		/// <summary>
		/// Set when leaving for another state so this menu stops drawing; GotFocus clears it when
		/// the menu is shown again.
		/// </summary>
		private bool skipDraw = false;
		float ElapsedTime;
        /// <summary>
        /// True between a confirmed Select and the state change; while set, navigation and further
        /// Select presses are ignored.
        /// </summary>
        bool FreezeState;
		#endregion
		
		#region ============= PUBLIC METHODS
		public GameModeSelection(Game game):
			base(game)
		{
			for(int i=0; i<(int)Sprite.Count; i++) Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);

			TitlePosition = MainMenuScreen.MatchemPositionCenter;
			// Subtracting half the texture size (integer division) turns the centre point into a
			// top-left position, e.g. a 400x100 sprite centred on (640, 150) lands at (440, 100).
			TitlePosition.X -= Sprites[(int)Sprite.GameMode].Width/2;
			TitlePosition.Y -= Sprites[(int)Sprite.GameMode].Height/2;
			PaidContentsPosition = Global.ScreenCenter;
			// Centres the paid-contents sprite on the screen, then shifts it 10 pixels right and
			// 60 down: for a 200-pixel-wide sprite X becomes centre.X - 90.
			PaidContentsPosition.X-=((Sprites[(int)Sprite.PaidContents].Width/2)-10);
			PaidContentsPosition.Y-=((Sprites[(int)Sprite.PaidContents].Height/2)-60);
		}
        
        public override bool ShouldDrawPrevious
        {
            get
            {
                return true;
            }
        }
        public override bool ShouldUpdatePrevious {
			get{return false;}
		}
		
        public override void Update(GameTime gameTime)
        {
			bool left = false;
            bool right = false;

            float sound_volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;

			ControllerManager cm = ControllerManager.Instance;
			if (FreezeState == true)
            {
				// The item keeps updating while frozen so its flash can play during the wait.
				MenuItems[CurrentMenuItem].Update(gameTime);
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // After 0.3 s the highlighted index is cast to GameMode and saved, which works
                // because Initialize places each item at its GameMode index.
                if (ElapsedTime > 0.3f)
                {
					((MatchemGame)game).optionsManager.Options.GameMode = (Matchem.Logic.GameMode)CurrentMenuItem;
					((MatchemGame)game).optionsManager.Save();
					// Go to selected item
					GameState stateItem = MenuItems[CurrentMenuItem].Target;
                    if (stateItem != null)
                    {
                        this.gameStateManager.ChangeState(MenuItems[CurrentMenuItem].Target, false);
                        ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, sound_volume);

						//this state loops around osmehow so man need to skipdraw
						skipDraw = true;
                        // Clearing the freeze, timer and flash lets the menu take input again when
                        // it regains focus.
                        FreezeState = false;

						//reset the sprite after flashing.
						MenuItems[CurrentMenuItem].ResetFlash();

                        ElapsedTime = 0.0f;
						skipDraw = true;
                        return;
                    }
                }
            }
            else
            {

				MenuItems[CurrentMenuItem].Update(gameTime);
            	
            	// Every active controller is polled and directions are OR-ed together, so any one
            	// player can move the highlight.
            	for (int i = 0; i < cm.ActivePlayerIndices.Count; ++i)
	            {
	                PlayerIndex playerIndex = cm.ActivePlayerIndices[i];
	                if (cm.GetAction((int)GameAction.Select, playerIndex))
	                {
	                    // In trial mode, confirming index 1 opens the marketplace for that player
	                    // if signed in to Live and never freezes the menu, so that entry is not
	                    // entered from a trial.
	                    if (Guide.IsTrialMode && CurrentMenuItem == 1)
	                    {
	                        SignedInGamer player = Gamer.SignedInGamers[playerIndex];
	                        if (player != null)
	                        {
	                            if (player.IsSignedInToLive)
	                            {
	                                Guide.ShowMarketplace(playerIndex);
	                            }
	                        }
	                    }
	                    else if (!FreezeState)
		                {
		                    FreezeState = true;
		                    MenuItems[CurrentMenuItem].Focused = true;
		                }
	                }
					else if (cm.GetAction((int)GameAction.Back, playerIndex))
	                {
	                	((MatchemGame)game).SoundManager.Play(FXClip.MenuBack, false, sound_volume);
	                	// Back pops this state and returns at once, so no further players are
	                	// processed this frame.
	                	gameStateManager.PopStates(1);
	                	return;
	                }
					
					// Up counts as left (previous item) and Down as right (next item), from either
					// the left stick or the digital action.
					right |= cm.GetAnalogLeftState((int)GameAction.Down, playerIndex);
		            left |= cm.GetAnalogLeftState((int)GameAction.Up, playerIndex);

					left |= cm.GetAction((int)GameAction.Up, playerIndex);
		            right |= cm.GetAction((int)GameAction.Down, playerIndex);
			    }
				// Both directions in one frame cancel out; a move is also blocked if a Select was
				// confirmed earlier in the same loop.
				if(left != right && !FreezeState) {
					MenuItems[CurrentMenuItem].ResetScale();
					if (left == true)
					{
						// Moving up from 0 wraps to the last item; moving down uses modulo, so
						// with two items index 1 goes back to 0.
						CurrentMenuItem--;
						if (CurrentMenuItem < 0)
						{
							CurrentMenuItem = MenuItems.Length - 1;
						}
					}
					else
					{
						CurrentMenuItem = (CurrentMenuItem + 1) % MenuItems.Length;
					}

					MenuItems[CurrentMenuItem].Selected = true;
					((MatchemGame)game).SoundManager.Play(FXClip.MenuSelect, false, sound_volume);
				}
            }
        }
		public override void GotFocus ()
		{
            skipDraw = false;
            ControllerManager controllerManager = (ControllerManager)game.Services.GetService(typeof(IControllerManager));
            controllerManager.GamePadMap = GameControllerActions.GamePadMapMainMenu;
			// Restores the highlight from the saved GameMode, so the stored value must be a valid
			// MenuItems index (0 or 1).
			CurrentMenuItem = (int)(((MatchemGame)game).optionsManager.Options.GameMode);
			MenuItems[CurrentMenuItem].Selected = true;
            GamerPresenceHelper.ChangePresenceMode(GamerPresenceMode.AtMenu);
		}
        
		public override void Initialize ()
		{
            MatchemGame matchemGame = (MatchemGame)game;
			// Both items lead to the same stage-selection state; they differ only in the GameMode
			// saved on confirm.
			MenuItems = new MenuItem[MENU_ITEMS];
            MenuItems[(int)GameMode.TimeAttack] = new MenuItem(Sprites[(int)Sprite.TimeAttack],
                Layer.Foreground, matchemGame.StateStageSelection);
            MenuItems[(int)GameMode.TimeAttack].Initialize((int)GameMode.TimeAttack);
            MenuItems[(int)GameMode.Challenge] = new MenuItem(Sprites[(int)Sprite.Challenge],
                Layer.Foreground, matchemGame.StateStageSelection);
            MenuItems[(int)GameMode.Challenge].Initialize((int)GameMode.Challenge);
			
			//menu entries get focus in the gotfocus method
			GotFocus();
		}
		
		public override void Deinitialize ()
		{
		}
		
        public override void Draw(GameTime gameTime)
        {
			if(skipDraw)return;
			Renderer r = Renderer.Instance;
			
			r.DrawSprite(Layer.Foreground, ref TitlePosition, Sprites[(int)Sprite.GameMode], ref yellow, DrawGroup.Transparent);
			
			for (int i = 0; i < MenuItems.Length; i++)
			{
				MenuItems[i].Render(gameTime);
			}
			// In trial mode the paid-contents sprite appears only while the last item is
			// highlighted, the same item that opens the marketplace.
			if(Guide.IsTrialMode && CurrentMenuItem == (MenuItems.Length-1)){
				r.DrawSprite(Layer.Foreground,ref PaidContentsPosition,Sprites[(int)Sprite.PaidContents],ref notint, DrawGroup.Transparent);
			}
		}
		#endregion
	}
}
