/*
 * Runs the title menu: three items leading to game-mode selection, the options menu or exit, drawn
 * with a title, underline, bottom-right button prompt, trial sticker and a pool of 32 rats.
 * Pressing Left and Right together sends a rat zig-zagging across the screen. Initialize blocks
 * until content loading reaches MainMenuLoaded, then builds the items. Update follows a select,
 * 0.3 s flash, then act sequence. The skipDraw flag both hides the menu after entering another
 * state and is toggled by the Fireplace action; while it is set, Update only watches for input
 * that clears it. GotFocus resets drawing, the gamepad mapping and the rats.
 */
#region ================== namespace references
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Matchem.Settings;
using GameplayLib;
using RenderLib;
using RenderLib.FXSystem;
using MatchemRuntimeData;
using ControllerLib;
using RenderLib.Node2D;
using AssetLib;
#endregion

namespace Matchem.States 
{
	internal sealed class MainMenuState : GameState
	{
		/// <summary>
		/// Must equal the number of Items values, since Initialize indexes MenuItems by Items.
		/// </summary>
		public static int MENU_ITEMS = 3;

		//define contant for menu counts
		#region ============= FIELDS
		
		private struct SecretRatInfo{
			/// <summary>
			/// One slot of the rat pool; inUse marks a walking rat, and a freed slot is reused by
			/// the next spawn.
			/// </summary>
			public bool inUse;
			public Vector2 rPos; //top left of rat
			public float hMod;  //modifies horizontal movement
			public float speedMod; //variuos speeds
			public int rLastFlip;//time since rat last flipped. Flips on a time basis not going off edges cuz need flipping in mid air for cool waves.
			public float rHmove;//direction of horiz move
		}

		/// <summary>
		/// Order must match SpriteNames: the constructor loads Sprites[i] from SpriteNames[i] for
		/// all six entries.
		/// </summary>
		internal enum Sprite
		{
		    StartGame,
		    Options,
		    ExitGame,
		    AvatarHunter,
		    Underline,
		    TitleGlow,
		    Count
		}

		/// <summary>
		/// Menu positions used as MenuItems indices; ExitGame being last lets Update treat the
		/// final null-target item as exit.
		/// </summary>
		internal enum Items
		{
		    StartGame,
		    GameOptions,
		    ExitGame
		}
		Random generator = new System.Random();
        /// <summary>
        /// Rat tuning: each frame X drops by (ratspeed + speedMod) * elapsedMs / ratMoveTime, the
        /// vertical offset moves by elapsedMs / ratMoveTime, direction flips every ratFlipTime ms,
        /// and a rat past ratFinishX is recycled to ratStartX.
        /// </summary>
        float ratspeed = 8;
		int ratMoveTime = 10;
		int ratFlipTime = 100;
		int ratFinishX = -100;
		int ratStartX = 1300;
		int ratHRand = 10;
		int ratSRand = 2;
        /// <summary>
        /// Fixed pool; when all 32 slots are in use, further spawn requests do nothing.
        /// </summary>
        SecretRatInfo[] SecretRats = new SecretRatInfo[32];
        Color SelectedMenuItemColour = Matchem.Settings.MainMenuScreen.SelectedMenuItemColour;
		Color UnselectedMenuItemColour = Matchem.Settings.MainMenuScreen.UnselectedMenuItemColour;
		SpriteFont Font, TitleFont;
		Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];
		readonly string[] SpriteNames =
		{
		    "sprites\\TEXT\\StartGame",
			"sprites\\TEXT\\Gameoptions",
			"sprites\\TEXT\\Exitgame",
			"sprites\\TEXT\\AvatarHunter",
			"sprites\\Underline",
            "sprites\\MenuBars"
		};
		Vector2 MatchemPosition;
		Vector2 zero = Vector2.Zero;
        Color notint = Color.White;
        Color fade = new Color(255, 255, 255, 0);
        Rectangle rect = new Rectangle(0,0, (int)Global.ScreenDimension.X, (int)Global.ScreenDimension.Y);
        Rectangle left_rect = new Rectangle(0,0, 80, (int)Global.ScreenDimension.Y);
        Vector2 FireplaceButtonPos;
        Vector2 FireplaceTextPos;
        FXEmitter[] Flares = new FXEmitter[2];
		MenuItem[] MenuItems;
		int CurrentMenuItem;
		Texture2D FireplaceText;
        Texture2D FireplaceButton;
        private bool skipDraw = false;
        Rectangle UnderlineRect ;
        Vector2 TitleGlowPosition;
        Texture2D SecretRat;
        Texture2D TrialSticker;
        Vector2 TrialStickerPosition;
        /// <summary>
        /// Destination and source for drawing only the top part of the sticker, used when no active
        /// player is signed in to Live.
        /// </summary>
        Rectangle TrialStickerNoTextDestinationRect;
        Rectangle TrialStickerNoTextSourceRect;
		/// <summary>
		/// Seconds since Select froze the menu; compared against 0.3 before acting on the item.
		/// </summary>
		float ElapsedTime;
        bool FreezeState;
		#endregion
		
		#region ============= PUBLIC METHODS
		public MainMenuState(Game game):
			base(game)
		{
            
			Font = game.Content.Load<SpriteFont>("fonts\\MenuItem");
			TitleFont = game.Content.Load<SpriteFont>("fonts\\Title");
            FireplaceText = game.Content.Load<Texture2D>("sprites\\TEXT\\Fireplace");
            FireplaceButton = game.Content.Load<Texture2D>("sprites\\xboxControllerBack");
            SecretRat = game.Content.Load<Texture2D>("sprites\\rat");
			for(int i=0; i<(int)Sprite.Count; i++) Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);
			MatchemPosition = MainMenuScreen.MatchemPositionCenter;
            MatchemPosition.X -= Sprites[(int)Sprite.AvatarHunter].Width/2;
            MatchemPosition.Y -= Sprites[(int)Sprite.AvatarHunter].Height / 2;
            // The underline spans the title's width and is centred horizontally on the title
            // centre.
            UnderlineRect.Width = Sprites[(int)Sprite.AvatarHunter].Width;
            UnderlineRect.Height = Sprites[(int)Sprite.Underline].Height;
            UnderlineRect.X = (int)(MainMenuScreen.MatchemPositionCenter.X - UnderlineRect.Width/2f);
            // Its vertical centre sits on the title's bottom edge: title top 100, height 80 and
            // underline height 20 give Y = 100 + 80 - 10 = 170.
            UnderlineRect.Y = (int)(MatchemPosition.Y + Sprites[(int)Sprite.AvatarHunter].Height - UnderlineRect.Height/2);
            TitleGlowPosition = MainMenuScreen.MatchemPositionCenter;
            TitleGlowPosition.X -= Sprites[(int)Sprite.TitleGlow].Width / 2;
            TitleGlowPosition.Y -= Sprites[(int)Sprite.TitleGlow].Height / 2;
            // The prompt text is anchored to the bottom-right of the safe zone, and the button
            // image is stacked directly above it, also right-aligned.
            FireplaceTextPos.X = Global.SafeZoneRight - FireplaceText.Width;
            FireplaceTextPos.Y = Global.SafeZoneBottom - FireplaceText.Height;
            FireplaceButtonPos.X = Global.SafeZoneRight - FireplaceButton.Width;
            FireplaceButtonPos.Y = FireplaceTextPos.Y - FireplaceButton.Height;

            TrialSticker = game.Content.Load<Texture2D>("sprites\\TrialSticker");
            // The full sticker sits 15 pixels inside the right safe edge at a fixed Y.
            TrialStickerPosition.X = Global.SafeZoneRight - TrialSticker.Width - 15;
            TrialStickerPosition.Y = 200;
            // The source keeps X and Y at zero, so it selects the top 221 rows at full width; the
            // destination copies that size to the sticker position, so both draw forms share a
            // top-left corner.
            TrialStickerNoTextSourceRect.Width = TrialSticker.Width;
            TrialStickerNoTextSourceRect.Height = 221;
            TrialStickerNoTextDestinationRect = TrialStickerNoTextSourceRect;
            TrialStickerNoTextDestinationRect.X = (int)TrialStickerPosition.X;
            TrialStickerNoTextDestinationRect.Y = (int)TrialStickerPosition.Y;
		}

        public override bool ShouldDrawPrevious
        {
            get
            {
                return true;
            }
        }
        public override bool ShouldUpdatePrevious {
			get{
				return false;
			}
		}
		public override void Initialize ()
		{
			// GotFocus runs before the items exist, which works because it never reads MenuItems.
			GotFocus();
            MatchemGame matchem_game = (MatchemGame)game;
            // Re-reads GetLoadingState until it reaches MainMenuLoaded, so this call blocks until
            // then; the item targets are only read afterwards.
            while (matchem_game.GetLoadingState() < ContentLoadingState.MainMenuLoaded)
            {
                // loop
            }
            
            MenuItems = new MenuItem[MENU_ITEMS];
            
            MenuItems[(int)Items.StartGame] = new MenuItem(Sprites[(int)Sprite.StartGame],
                Layer.Foreground, matchem_game.StateGameModeSelection);
            MenuItems[(int)Items.StartGame].Initialize((int)Items.StartGame);
            MenuItems[(int)Items.GameOptions] = new MenuItem(Sprites[(int)Sprite.Options],
                Layer.Foreground, matchem_game.StateOptionsMenu);
            MenuItems[(int)Items.GameOptions].Initialize((int)Items.GameOptions);
            // ExitGame has no target state; Update detects it by position and calls game.Exit
            // instead of changing state.
            MenuItems[(int)Items.ExitGame] = new MenuItem(Sprites[(int)Sprite.ExitGame],
                Layer.Foreground, null);
            MenuItems[(int)Items.ExitGame].Initialize((int)Items.ExitGame);
			
			// Only the highlight flag is set; CurrentMenuItem keeps its default of 0, which is
			// StartGame.
			MenuItems[(int)Items.StartGame].Selected = true;
		}

        /// <summary>
        /// Returns all 32 slots to idle at (1300, 625) with no offsets and vertical direction -1,
        /// so no rat is drawn after the menu regains focus.
        /// </summary>
        private void ResetRats()
        {
			for(int i=0;i<SecretRats.Length;i++){
				SecretRats[i].rPos = new Vector2(1300,625);
				SecretRats[i].hMod = 0;
				SecretRats[i].inUse = false;
				SecretRats[i].rLastFlip = 0;
				SecretRats[i].speedMod = 0;
				SecretRats[i].rHmove = -1;
			}
        }
        public override void Update(GameTime gameTime)
        {
			ControllerManager cm = ControllerManager.Instance;
			bool left = false;
            bool right = false;

            float sound_volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
			// While hidden, normal handling is skipped: any listed action from an active player
			// toggles the flag, and the method returns without moving rats or the highlight.
			if(skipDraw){
				for (int i = 0; i < cm.ActivePlayerIndices.Count; ++i)
	            {
	                PlayerIndex playerIndex = cm.ActivePlayerIndices[i];

	                if (cm.GetAction((int)GameAction.Menu, playerIndex)
	                        || cm.GetAction((int)GameAction.Back, playerIndex)
	                        || cm.GetAction((int)GameAction.Fireplace, playerIndex)
	                        || cm.GetAction((int)GameAction.Left, playerIndex)
	                        || cm.GetAction((int)GameAction.Select, playerIndex)
	                        || cm.GetAction((int)GameAction.Down, playerIndex)
	                        || cm.GetAction((int)GameAction.Right, playerIndex)
	                        || cm.GetAction((int)GameAction.Up, playerIndex))
	                {
	                	skipDraw = !skipDraw;
	                }
	            }
				return;
			}
			// The highlighted item updates every visible frame, including during the flash.
			MenuItems[CurrentMenuItem].Update(gameTime);
            
			if (FreezeState == true)
            {
                ElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Once 0.3 s have passed, a non-null target is entered; otherwise the last item
                // exits the game.
                if (ElapsedTime > 0.3f)
                {
					// Go to selected item
					GameState stateItem = MenuItems[CurrentMenuItem].Target;
                    if (stateItem != null)
                    {
                        this.gameStateManager.ChangeState(MenuItems[CurrentMenuItem].Target, false);
                        ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, sound_volume);

                        // set skipDraw so we don't draw the main menu (the first state) again
                        skipDraw = true;

                        // Clearing the freeze, flash and timer lets the menu take input straight
                        // away when shown again, with the item still Selected.
                        FreezeState = false;

						//reset the sprite after flashing.
						MenuItems[CurrentMenuItem].ResetFlash();
						MenuItems[CurrentMenuItem].Selected = true;

                        ElapsedTime = 0.0f;
                        return;
                    }
                    else if (CurrentMenuItem == (MenuItems.Length-1))
                    {
                        game.Exit();
                    }
                }
            }
            else
            {
            	// Input from all active players is merged: Select from any of them freezes the
            	// menu, and directions are OR-ed together.
            	for (int i = 0; i < cm.ActivePlayerIndices.Count; ++i)
	            {
	                PlayerIndex playerIndex = cm.ActivePlayerIndices[i];
	                if (cm.GetAction((int)GameAction.Select, playerIndex) && !FreezeState)
		            {
		                FreezeState = true;
						MenuItems[CurrentMenuItem].Focused = true;
	                }
					
					right |= cm.GetAnalogLeftState((int)GameAction.Down, playerIndex);
		            left |= cm.GetAnalogLeftState((int)GameAction.Up, playerIndex);

					left |= cm.GetAction((int)GameAction.Up, playerIndex);
		            right |= cm.GetAction((int)GameAction.Down, playerIndex);
                    
                    // toggle debug controls
                    if (cm.GetAction((int)GameAction.Fireplace, playerIndex))
                    {
                    	// Fireplace hides the menu; the skipDraw branch above then waits for input
                    	// to show it again.
                    	skipDraw = !skipDraw;
                    }
                    else if (cm.GetAction((int)GameAction.Buy, playerIndex))
                    {
                        // Buy opens the marketplace only when that player is signed in to Live and
                        // the game is a trial; an absent gamer is skipped.
                        SignedInGamer player = Gamer.SignedInGamers[playerIndex];
                        if (player != null)
                        {
                            if (player.IsSignedInToLive && Guide.IsTrialMode)
                            {
                                Guide.ShowMarketplace(playerIndex);
                            }
                        }
                    }
                    
					// Left and Right held together claim the first free rat slot once per player
					// per frame; speedMod becomes -1 or 0 (Next(2) - 1) and the starting offset
					// hMod 0 to 9.
					if(cm.GetAction((int)GameAction.Left, playerIndex) &&
					   cm.GetAction((int)GameAction.Right, playerIndex)){
							//make a rat
						for(int s =0; s<SecretRats.Length; s++){
							if(!SecretRats[s].inUse){
								SecretRats[s].inUse=true;
								SecretRats[s].speedMod = generator.Next(ratSRand)-1;
								SecretRats[s].hMod = generator.Next(ratHRand);
								break;
							}
						}
					}
			    }
					// Rats advance only while the menu is not frozen. At 16 ms per frame with
					// speedMod 0, X drops 8 * 16 / 10 = 12.8 pixels and hMod changes by 1.6.
					// Direction reverses once rLastFlip reaches 100 ms, about every seventh frame.
					for(int r =0; r<SecretRats.Length; r++){
						if(SecretRats[r].inUse){
							SecretRats[r].rLastFlip+= gameTime.ElapsedGameTime.Milliseconds;
							SecretRats[r].hMod+= ((SecretRats[r].rHmove * gameTime.ElapsedGameTime.Milliseconds)/ratMoveTime);
							SecretRats[r].rPos.X-= ((ratspeed+SecretRats[r].speedMod) * gameTime.ElapsedGameTime.Milliseconds)/ratMoveTime;
							if(SecretRats[r].rLastFlip >= ratFlipTime){
								SecretRats[r].rHmove *= -1;
								SecretRats[r].rLastFlip = 0;
							}
							// Past X = -100 the slot is freed and its X reset to 1300; hMod is
							// overwritten on the next spawn.
							if(SecretRats[r].rPos.X < ratFinishX){
								SecretRats[r].inUse = false;
								SecretRats[r].rPos.X = ratStartX;
							}
						}
					}
				// Moves are ignored when both directions arrive together or after a Select; up
				// from 0 wraps to 2, and down from 2 wraps to 0 via modulo 3.
				if(left != right && !FreezeState) {
					MenuItems[CurrentMenuItem].ResetScale();
					if (left == true)
					{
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
		
		/// <summary>
		/// Called on initialisation and on regaining focus: shows the menu, restores the main-menu
		/// gamepad mapping, clears all rats and reports menu presence. CurrentMenuItem keeps its
		/// previous value.
		/// </summary>
		public override void GotFocus ()
		{
            skipDraw = false;
            ControllerManager controllerManager = (ControllerManager)game.Services.GetService(typeof(IControllerManager));
            controllerManager.GamePadMap = GameControllerActions.GamePadMapMainMenu;
			SelectMenu(0, false);
			ResetRats();
            GamerPresenceHelper.ChangePresenceMode(GamerPresenceMode.AtMenu);
        }
		
		public override void Deinitialize ()
		{
		}
		
		/// <summary>
		/// Plays the select sound only when play_sound is true, at the options volume as a fraction
		/// (75 becomes 0.75); GotFocus passes false, so no sound plays there.
		/// </summary>
		void SelectMenu(int idx, bool play_sound)
		{
			if (play_sound == true)
			{
				float sound_volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
                ((MatchemGame)game).SoundManager.Play(FXClip.MenuSelect, false, sound_volume);
			}
		}
		
		
        public override void Draw(GameTime gameTime)
        {
			// Returning early hides everything, rats included, while the menu is toggled off or
			// another state is on top.
			if(skipDraw)return;
			
            // The foreground layer holds the button prompt, menu items, sticker and rats; the
            // title glow, title and underline go on the middle layer.
            Renderer.Instance.DrawSprite(Layer.Foreground, ref FireplaceButtonPos, FireplaceButton, ref notint, DrawGroup.Transparent);
            Renderer.Instance.DrawSprite(Layer.Foreground, ref FireplaceTextPos, FireplaceText, ref notint, DrawGroup.Transparent);
			// draw static stuff
			Renderer.Instance.DrawSprite(Layer.Middle, ref TitleGlowPosition, Sprites[(int)Sprite.TitleGlow], ref notint, DrawGroup.Transparent);
			Renderer.Instance.DrawSprite(Layer.Middle, ref  MatchemPosition, Sprites[(int)Sprite.AvatarHunter], ref notint, DrawGroup.Transparent);
			Renderer.Instance.DrawSprite(Layer.Middle, ref UnderlineRect, Sprites[(int)Sprite.Underline], ref notint, DrawGroup.Transparent);
            for (int i = 0; i < MenuItems.Length; i++)
			{
				MenuItems[i].Render(gameTime);
			}
			// trial sticker
			if (Guide.IsTrialMode)
			{
                // The full sticker is drawn if at least one active player is signed in to Live;
                // otherwise only its top section is drawn.
                bool signed_in_to_live = false;
                
			    ControllerManager controllerManager = ControllerManager.Instance;
			    for(int i = 0; i < controllerManager.ActivePlayerIndices.Count; ++i)
			    {
			        PlayerIndex playerIndex = controllerManager.ActivePlayerIndices[i];
			        SignedInGamer player = Gamer.SignedInGamers[playerIndex];
			        if (player != null)
			        {
			            if (player.IsSignedInToLive)
			            {
			                signed_in_to_live = true;
			                break;
			            }
			        }
			    }
			    
			    
			    if (signed_in_to_live == true)
			    {
			        Renderer.Instance.DrawSprite(Layer.Foreground, ref TrialStickerPosition, TrialSticker, ref notint, DrawGroup.Transparent);
			    }
			    else
			    {
			        Renderer.Instance.DrawSprite(Layer.Foreground, ref TrialStickerNoTextDestinationRect,
			                                     TrialStickerNoTextSourceRect, TrialSticker,
			                                     ref notint, DrawGroup.Transparent);
			    }
			}

			// Each active rat is drawn at its walking X, with hMod added to its base Y to give the
			// vertical swing.
			Vector2 ratpos = Vector2.Zero;
			for(int i = 0; i<SecretRats.Length; i++){
				if(SecretRats[i].inUse){
					ratpos.X = SecretRats[i].rPos.X;
					ratpos.Y = SecretRats[i].rPos.Y+SecretRats[i].hMod;
					Renderer.Instance.DrawSprite(Layer.Foreground, ref ratpos, SecretRat, ref notint, DrawGroup.Transparent);
				}
			}
		}
		#endregion
	}
}
