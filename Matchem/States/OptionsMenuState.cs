using System;
using GameplayLib;
using ControllerLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using RenderLib;
using Node2D = RenderLib.Node2D;

namespace Matchem.States
{
	/// <summary>
	/// This is the game state for the options menu system
	/// </summary>
	internal sealed class OptionsMenuState : GameState
	{
		/// <summary>
		///		These are the menu items from top to bottom
		/// </summary>
		private enum MenuList
		{
			/// <summary>
			/// Values are MenuItems indices and the on-screen top-to-bottom order. Update and
			/// UpdateFlame also test 0–3 directly, so a reorder must change them too.
			/// </summary>
			MusicVolumn = 0,
			SoundVolumn = 1,
			VoiceVolumn = 2,
			Lightning = 3,
			Credits = 4,
			Count
		}

		/// <summary>
		///		Handles all the sprite names
		/// </summary>
		internal enum Sprite
		{
			/// <summary>
			/// Indices into Sprites; the order must match SpriteNames.
			/// </summary>
			Options = 0,
			MusicFX = 1,
			SoundFX = 2,
			VoiceFX = 3,
			Lightning = 4,
			Credits = 5,
			Count
		}

		/// <summary>
		///		A list of strings that describe all the percentages
		/// </summary>
		private static string[] Percents = 
		{ 
			"sprites\\TEXT\\Off",
			"sprites\\TEXT\\10",
			"sprites\\TEXT\\20",
			"sprites\\TEXT\\30",
			"sprites\\TEXT\\40",
			"sprites\\TEXT\\50",
			"sprites\\TEXT\\60",
			"sprites\\TEXT\\70",
			"sprites\\TEXT\\80",
			"sprites\\TEXT\\90",
			"sprites\\TEXT\\100"
		};

		/// <summary>
		///		A list of strings that describe all the toggles
		/// </summary>
		private static string[] Toggles = 
		{ 
			"sprites\\TEXT\\Off",
			"sprites\\TEXT\\On",
		};
		
		/// <summary>
		///		General purpose yellow
		/// </summary>
		private Color yellow = Color.Yellow;

		/// <summary>
		///		The foreground color for selected menu items
		/// </summary>
		private Color SelectedMenuItemColour = Matchem.Settings.OptionsMenuScreen.SelectedMenuItemColour;

		/// <summary>
		///		The foreground color for items that are not selected
		/// </summary>
		private Color UnselectedMenuItemColour = Matchem.Settings.OptionsMenuScreen.UnselectedMenuItemColour;

		/// <summary>
		///		The centre position of the top menu item
		/// </summary>
		private Vector2 Pos = Matchem.Settings.MainMenuScreen.TopMenuItemPositionCenter;

		/// <summary>
		///		The text sprites to load
		/// </summary>
		private readonly string[] SpriteNames = 
		{ 
			"sprites\\TEXT\\Gameoptions",
			"sprites\\TEXT\\Musicfx",
			"sprites\\TEXT\\Soundfx",
			"sprites\\TEXT\\Voicefx",
			"sprites\\TEXT\\Lightning",
			"sprites\\TEXT\\Credits"
		};

		/// <summary>
		///		This holds the loaded texture characters for all the percentages
		/// </summary>
		private Texture2D[] PercentSprites = new Texture2D[Percents.Length];

		/// <summary>
		///		This holds the loaded texture characters for all the toggles
		/// </summary>
		private Texture2D[] ToggleSprites = new Texture2D[Toggles.Length];

		/// <summary>
		///		The text sprites for the options menu
		/// </summary>
		private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];

		/// <summary>
		///		The position in 2d world space for the options text
		/// </summary>
		private Vector2 OptionsPosition;

		/// <summary>
		///		The position in 2d world space for the soundfx text
		/// </summary>
		private Rectangle SoundFXRect;

		/// <summary>
		///		The position in 2d world space for the musicfx text
		/// </summary>
		private Rectangle MusicFXRect;

		/// <summary>
		///		The position in 2d world space for the voice fx text
		/// </summary>
		private Rectangle VoiceFXRect;

		/// <summary>
		///		The position in 2d world space for the lightning text
		/// </summary>
		private Rectangle LightningRect;

		/// <summary>
		///		A flag used to avoid rendering problems
		/// </summary>
		private bool skipDraw;

		/// <summary>
		///		This holds all the menu items for the menu
		/// </summary>
		private MenuItem[] MenuItems;

		/// <summary>
		///		The index of the currently selected menu item
		/// </summary>
		private int CurrentMenuItem;

		/// <summary>
		///		The music volume
		/// </summary>
		private int MusicVolume;

		/// <summary>
		///		The soundfx volume
		/// </summary>
		private int SoundVolume;

		/// <summary>
		///		The voice fx volume
		/// </summary>
		private int VoiceVolume;

		/// <summary>
		///		On or off
		/// </summary>
		private bool LightningEffect;

		/// <summary>
		///		A local timer used to check how long the selected menu item has been flashing
		/// </summary>
		private float ElapsedTime;

		/// <summary>
		///		Should we freeze the current animation
		/// </summary>
		private bool FreezeState;

		/// <summary>
		///		The flame used to help show currently selected menu item
		/// </summary>
		private Texture2D FlameSprite;

		/// <summary>
		///		The position for the right flame
		/// </summary>
		private Vector2 FlamePosRight;

		/// <summary>
		///		The position for the left flame
		/// </summary>
		private Vector2 FlamePosLeft;

		/// <summary>
		///		Creates a new instance of this class
		/// </summary>
		/// <param name="game">The game to pass to the base class constructor</param>
		public OptionsMenuState(Microsoft.Xna.Framework.Game game)
			: base(game)
		{
			for(int i = 0; i < (int)Sprite.Count; i++)
			{
				Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);
			}

			for (int i = 0; i < Percents.Length; i++)
			{
				PercentSprites[i] = game.Content.Load<Texture2D>(Percents[i]);
			}

			for (int i = 0; i < Toggles.Length; i++)
			{
				ToggleSprites[i] = game.Content.Load<Texture2D>(Toggles[i]);
			}

			// Entries are created in Initialize, which must run before Update, Draw or GotFocus
			// index this array.
			MenuItems = new MenuItem[(int)MenuList.Count];

			/// Position the options menu
            OptionsPosition = Matchem.Settings.OptionsMenuScreen.OptionsPositionCenter;
			OptionsPosition.X -= Sprites[(int)Sprite.Options].Width / 2;
			OptionsPosition.Y -= Sprites[(int)Sprite.Options].Height / 2;

			// Labels are drawn at 90% size, e.g. a 200x40 texture gets a 180x36 rect.
			SoundFXRect = new Rectangle(0, 0, (int)(Sprites[(int)Sprite.SoundFX].Width * 0.9f), (int)(Sprites[(int)Sprite.SoundFX].Height * 0.9f));
			MusicFXRect = new Rectangle(0, 0, (int)(Sprites[(int)Sprite.MusicFX].Width * 0.9f), (int)(Sprites[(int)Sprite.MusicFX].Height * 0.9f));
			VoiceFXRect = new Rectangle(0, 0, (int)(Sprites[(int)Sprite.VoiceFX].Width * 0.9f), (int)(Sprites[(int)Sprite.VoiceFX].Height * 0.9f));
            LightningRect = new Rectangle(0, 0, (int)(Sprites[(int)Sprite.Lightning].Width * 0.9f), (int)(Sprites[(int)Sprite.Lightning].Height * 0.9f));
			// Labels start at the main menu's top item centre. Each is 50 px below the last and
			// shifted 10 px left of centre.
			Vector2 NextItemPosition = Matchem.Settings.MainMenuScreen.TopMenuItemPositionCenter;

			// Centred on the row, e.g. centre Y 300 with height 36 gives Y 282.
			MusicFXRect.Y = (int)(NextItemPosition.Y - MusicFXRect.Height / 2);
			MusicFXRect.X = (int)(NextItemPosition.X - MusicFXRect.Width / 2) - 10;

			NextItemPosition.Y += 50;
			SoundFXRect.Y = (int)(NextItemPosition.Y - SoundFXRect.Height / 2);
			SoundFXRect.X = (int)(NextItemPosition.X - SoundFXRect.Width / 2) - 10;

			NextItemPosition.Y += 50;
			VoiceFXRect.Y = (int)(NextItemPosition.Y - VoiceFXRect.Height / 2);
			VoiceFXRect.X = (int)(NextItemPosition.X - VoiceFXRect.Width / 2) - 10;

			NextItemPosition.Y += 50;
			LightningRect.Y = (int)(NextItemPosition.Y - LightningRect.Height / 2);
			LightningRect.X = (int)(NextItemPosition.X - LightningRect.Width / 2) - 10;

			/// Get the first flame sprite
			FlameSprite = Matchem.Helper.BlueFlameAnimation.Instance.UpdateAndGetSprite();
		}

		/// <summary>
		///		We should want to draw the state below us
		/// </summary>
		public override bool ShouldDrawPrevious
		{
			get { return true; }
		}

		/// <summary>
		///		Should we want to update the state below us
		/// </summary>
		public override bool ShouldUpdatePrevious
		{
			get { return false; }
		}

		/// <summary>
		///		Update the options menu state
		/// </summary>
		/// <param name="gameTime">A snapshot of the timing values for the current frame</param>
		public override void Update(GameTime gameTime)
		{
			// OR of all players each frame: bUpButtonEdge holds Up, bUpButtonState Down,
			// bDownButtonEdge Left, bDownButtonState Right.
			bool bUpButtonEdge = false;
			bool bUpButtonState = false;
			bool bDownButtonEdge = false;
			bool bDownButtonState = false;

			// Update the animation
			MenuItems[CurrentMenuItem].Update(gameTime);
			
			/// If we are freezing the state, we need to take control so the user cannot go to the next menu
			if (FreezeState)
			{
				/// Keep track of how long we have been at the freeze state
				ElapsedTime += (float)(gameTime.ElapsedGameTime.TotalSeconds);

				/// When it has been long enough, change the state over
				if (ElapsedTime > 0.3f)
				{
					//save if the user changed some game settings
					((MatchemGame)game).optionsManager.Save();

					if (MenuItems[CurrentMenuItem].Target != null)
					{
						// Hides this menu while the target state is on top; GotFocus clears it on
						// return.
						skipDraw = true;
						gameStateManager.ChangeState(MenuItems[CurrentMenuItem].Target, false);
						((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter,false,SoundVolume / 10.0f);
						MenuItems[CurrentMenuItem].ResetFlash();
						this.ElapsedTime = 0;
						FreezeState = false;
					}
				}				
			}

			/// Read the controller input
			else
			{
				ControllerManager controllerManager = (ControllerManager)game.Services.GetService(typeof(IControllerManager));

				for (int i = 0; i < controllerManager.ActivePlayerIndices.Count; ++i)
				{
					PlayerIndex index = controllerManager.ActivePlayerIndices[i];

					/// Pressed A - move to next state
					if (controllerManager.GetAction((int)GameAction.Select, index))
					{
						/// Only menu items with a target can be entered
						if (MenuItems[CurrentMenuItem].Target != null)
						{
							FreezeState = true;
							MenuItems[CurrentMenuItem].Focused = true;
						}
					}

					/// Pressed B - move to last state
					else if (controllerManager.GetAction((int)GameAction.Back, index))
					{
						((MatchemGame)game).SoundManager.Play(FXClip.MenuBack,false,SoundVolume / 10.0f);

						//save if the user changed some game settings
						((MatchemGame)game).optionsManager.Save();

						/// pop back to the previous state
						gameStateManager.PopStates(1);

						// Returns immediately, so no further players or navigation are processed
						// after the pop.
						return;
					}

					// Stick and button input are merged so either one drives the menu.
					bUpButtonEdge |= controllerManager.GetAnalogLeftState((int)GameAction.Up,index);
					bUpButtonState |= controllerManager.GetAnalogLeftState((int)GameAction.Down,index);
					bDownButtonEdge |= controllerManager.GetAnalogLeftState((int)GameAction.Left,index);
					bDownButtonState |= controllerManager.GetAnalogLeftState((int)GameAction.Right,index);

					bUpButtonEdge |= controllerManager.GetAction((int)GameAction.Up, index);
					bUpButtonState |= controllerManager.GetAction((int)GameAction.Down, index);
					bDownButtonState |= controllerManager.GetAction((int)GameAction.Right,index);
					bDownButtonEdge |= controllerManager.GetAction((int)GameAction.Left,index);
				}

				/// Player pressed the direction Up, or Down
				if (bUpButtonEdge != bUpButtonState && !FreezeState)
				{
					MenuItems[CurrentMenuItem].ResetScale();
					if (bUpButtonEdge)
					{
						CurrentMenuItem--;
						if (CurrentMenuItem < 0)
						{
							// Going up from the top wraps to the last item, Credits.
							CurrentMenuItem = (int)MenuList.Count - 1;
						}
					}
					else
					{
						// Going down from Credits (4) wraps to 0.
						CurrentMenuItem = ++CurrentMenuItem % ((int)MenuList.Count);
					}

					/// set flags on our selected menu item
					MenuItems[CurrentMenuItem].Selected = true;
					/// adjust flame
					UpdateFlame();

					((MatchemGame)game).SoundManager.Play(FXClip.MenuSelect,false,SoundVolume / 10.0f);
				}

				/// Player pressed the direction left or right
				if (bDownButtonState != bDownButtonEdge)
				{
					// Each Left or Right step changes the value by 10 on the 0–100 scale.
					int incValue = bDownButtonState ? 10 : -10;

					if (CurrentMenuItem == 0)
					{
						/// update our volume
						int newMusicVolume = Math.Min(((MatchemGame)game).optionsManager.Options.MusicVolume + incValue, 100);
						// Clamped to 0–100, e.g. 100 + 10 stays 100, so nothing changes and no
						// sound plays at the ends.
						newMusicVolume = Math.Max(newMusicVolume, 0);

						/// if a change happened
						if (((MatchemGame)game).optionsManager.Options.MusicVolume != newMusicVolume)
						{
							((MatchemGame)game).SoundManager.Play(FXClip.MenuOptionSwitch,false,SoundVolume / 10.0f);
							((MatchemGame)game).optionsManager.Options.MusicVolume = newMusicVolume;
							// Percent sprite index is volume / 10, e.g. 70 gives
							// PercentSprites[7], and 0 gives the Off sprite.
							MusicVolume = newMusicVolume / 10;
							// MediaPlayer takes 0–1. It is only set while the game controls
							// playback, so music the user is playing keeps its own volume.
							if (MediaPlayer.GameHasControl) MediaPlayer.Volume = newMusicVolume / 100.0f;	//Immediately apply volume adjustment changes
							MenuItems[CurrentMenuItem].SwapSprite(PercentSprites[MusicVolume]);
							MenuItems[CurrentMenuItem].Selected = true;
						}
					}
					else if (CurrentMenuItem == 1)
					{
						/// update our volume
						int newSoundVolume = Math.Min(((MatchemGame)game).optionsManager.Options.SoundVolume + incValue, 100);
						newSoundVolume = Math.Max(newSoundVolume, 0);

						/// if a change happened
						if (((MatchemGame)game).optionsManager.Options.SoundVolume != newSoundVolume)
						{
							((MatchemGame)game).SoundManager.Play(FXClip.MenuOptionSwitch,false,SoundVolume / 10.0f);
							((MatchemGame)game).optionsManager.Options.SoundVolume = newSoundVolume;
							// This field also sets the volume of every menu sound played from this
							// state.
							SoundVolume = newSoundVolume / 10;
							MenuItems[CurrentMenuItem].SwapSprite(PercentSprites[SoundVolume]);
							MenuItems[CurrentMenuItem].Selected = true;

							//update loop sounds playing in other states as well
							UpdateAllLoopableSoundsVolume();
						}
					}
					else if (CurrentMenuItem == 2)
					{
						/// update our volume
						int newVoiceVolume = Math.Min(((MatchemGame)game).optionsManager.Options.VoiceVolume + incValue, 100);
						newVoiceVolume = Math.Max(newVoiceVolume, 0);

						/// if a change happened
						if (((MatchemGame)game).optionsManager.Options.VoiceVolume != newVoiceVolume)
						{
							((MatchemGame)game).SoundManager.Play(FXClip.MenuOptionSwitch,false,SoundVolume / 10.0f);
							((MatchemGame)game).optionsManager.Options.VoiceVolume = newVoiceVolume;
							VoiceVolume = newVoiceVolume / 10;
							MenuItems[CurrentMenuItem].SwapSprite(PercentSprites[VoiceVolume]);
							MenuItems[CurrentMenuItem].Selected = true;
						}
					}
					else if(CurrentMenuItem == 3)
					{
						/// update lightning effect
						LightningEffect = !LightningEffect;

						/// if a change happened
						if (((MatchemGame)game).optionsManager.Options.LightningEffect != LightningEffect)
						{
							((MatchemGame)game).SoundManager.Play(FXClip.MenuOptionSwitch,false,SoundVolume / 10.0f);
							((MatchemGame)game).optionsManager.Options.LightningEffect = LightningEffect;
							// Convert.ToInt32 maps false to 0 (Off) and true to 1 (On) in
							// ToggleSprites.
							int index = System.Convert.ToInt32(LightningEffect);
							MenuItems[CurrentMenuItem].SwapSprite(ToggleSprites[index]);
							MenuItems[CurrentMenuItem].Selected = true;
						}
					}
				}
			}
		}

		/// <summary>
		///		Render the game state
		/// </summary>
		/// <param name="gameTime">A snapshot of the timing values for the current frame</param>
		public override void Draw(GameTime gameTime)
		{
			// Set while the credits screen is on top; GotFocus clears it.
			if (skipDraw)
			{
				return;
			}	
			
			Color c = Color.White;
			Renderer renderer = Renderer.Instance;

			// Draw the "OPTIONS" title
			renderer.DrawSprite(Node2D.Layer.Foreground, ref OptionsPosition, Sprites[(int)Sprite.Options], ref yellow, DrawGroup.Transparent);
			
			// Draw all the menu items
			for(int i = 0; i < MenuItems.Length; ++i)
			{
				MenuItems[i].Render (gameTime);
			}

			// Flames appear only beside the four setting rows and are hidden when Credits is
			// selected.
			if (CurrentMenuItem < (int)MenuList.Credits)
			{
				// Animate the flame, then draw it
				FlameSprite = Matchem.Helper.BlueFlameAnimation.Instance.UpdateAndGetSprite();

				renderer.DrawSprite(Node2D.Layer.Foreground, ref FlamePosLeft, FlameSprite, ref c, DrawGroup.Transparent);
				renderer.DrawSprite(Node2D.Layer.Foreground, ref FlamePosRight, FlameSprite, ref c, DrawGroup.Transparent);
			}

			// Draw the SOUND, MUSIC and VOICE FX and the LIGHTNING text
			renderer.DrawSprite(Node2D.Layer.Foreground, ref SoundFXRect, Sprites[(int)Sprite.SoundFX], ref c, DrawGroup.Transparent);
			renderer.DrawSprite(Node2D.Layer.Foreground, ref MusicFXRect, Sprites[(int)Sprite.MusicFX], ref c, DrawGroup.Transparent);
			renderer.DrawSprite(Node2D.Layer.Foreground, ref VoiceFXRect, Sprites[(int)Sprite.VoiceFX], ref c, DrawGroup.Transparent);
			renderer.DrawSprite(Node2D.Layer.Foreground, ref LightningRect, Sprites[(int)Sprite.Lightning], ref c, DrawGroup.Transparent);
		}

		/// <summary>
		///		Whenever we get focus, reset our variables
		/// </summary>
		public override void GotFocus()
		{
			// Assumes Initialize has filled MenuItems, since it selects the current item and
			// repositions the flames.
			base.GotFocus();

			skipDraw = false;
			/// set flags on our selected menu item
			MenuItems[CurrentMenuItem].Selected = true;
			/// adjust flame
			UpdateFlame();

			//update rich presence
			GamerPresenceHelper.ChangePresenceMode(GamerPresenceMode.AtMenu);
		}

		/// <summary>
		///		Create the menu items from the current options
		/// </summary>
		public override void Initialize()
		{
			//wait until loading is complete,
			//GotFocus() gets called within Initialize

			MatchemGame castedGame = (MatchemGame)game;
			// Spins on this thread until loading reaches OptionLoaded. The enum is compared as
			// int, so its member order defines "loaded".
			while ((int)castedGame.GetLoadingState() < (int)ContentLoadingState.OptionLoaded)
			{
			}

			// Stored volumes must be 0–100; dividing by 10 gives the 0–10 percent sprite index.
			MusicVolume = ((MatchemGame)game).optionsManager.Options.MusicVolume / 10;
			MenuItems[0] = new MenuItem(PercentSprites[MusicVolume], Node2D.Layer.Foreground, null);
			MenuItems[0].Initialize(0);
			MenuItems[0].AdjustPosition(125, 3);
			MenuItems[0].OverrideFlames = true;

			SoundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 10;
			MenuItems[1] = new MenuItem(PercentSprites[SoundVolume], Node2D.Layer.Foreground, null);
			MenuItems[1].Initialize(1);
			MenuItems[1].AdjustPosition(125, 3);
			MenuItems[1].OverrideFlames = true;

			VoiceVolume = ((MatchemGame)game).optionsManager.Options.VoiceVolume / 10;
			MenuItems[2] = new MenuItem(PercentSprites[VoiceVolume], Node2D.Layer.Foreground, null);
			MenuItems[2].Initialize(2);
			MenuItems[2].AdjustPosition(125,3);
			MenuItems[2].OverrideFlames = true;

			LightningEffect = ((MatchemGame)game).optionsManager.Options.LightningEffect;
			MenuItems[3] = new MenuItem(ToggleSprites[System.Convert.ToInt32(LightningEffect)], Node2D.Layer.Foreground, null);
			MenuItems[3].Initialize(3);
			MenuItems[3].AdjustPosition(125, -10);
			MenuItems[3].OverrideFlames = true;
			
			/// Credits menu item has a target
            MenuItems[4] = new MenuItem(Sprites[(int)Sprite.Credits], Node2D.Layer.Foreground, ((MatchemGame)game).StateCreditsScreen);
			MenuItems[4].Initialize(4);

			// Called last so MenuItems exists before GotFocus selects an item and places the
			// flames.
			GotFocus();
		}

		/// <summary>
		///		Update the flame used as a visible indicator
		/// </summary>
		private void UpdateFlame()
		{
			// The left flame sits 55 px left of the label and the right flame 43 px past its right
			// edge, both 5 px higher. Credits leaves the flame positions unchanged because Draw
			// hides the flames.
			if (CurrentMenuItem == (int)MenuList.MusicVolumn)
			{
				FlamePosLeft.X = MusicFXRect.X - 55;
				FlamePosLeft.Y = MusicFXRect.Y- 5;

				FlamePosRight.X = MusicFXRect.X + MusicFXRect.Width + 43;
				FlamePosRight.Y = MusicFXRect.Y - 5;
			}
			else if (CurrentMenuItem == (int)MenuList.SoundVolumn)
			{
				FlamePosLeft.X = SoundFXRect.X - 55;
				FlamePosLeft.Y = SoundFXRect.Y- 5;

				FlamePosRight.X = SoundFXRect.X + SoundFXRect.Width + 43;
				FlamePosRight.Y = SoundFXRect.Y - 5;
			}
			else if (CurrentMenuItem == (int)MenuList.VoiceVolumn)
			{
				FlamePosLeft.X = VoiceFXRect.X - 55;
				FlamePosLeft.Y = VoiceFXRect.Y - 5;

				FlamePosRight.X = VoiceFXRect.X + VoiceFXRect.Width + 43;
				FlamePosRight.Y = VoiceFXRect.Y - 5;
			}
			else if (CurrentMenuItem == (int)MenuList.Lightning)
			{
				FlamePosLeft.X = LightningRect.X - 55;
				FlamePosLeft.Y = LightningRect.Y - 5;

				FlamePosRight.X = LightningRect.X + LightningRect.Width + 43;
				FlamePosRight.Y = LightningRect.Y - 5;
			}
		}

		/// <summary>
		///		We have lost focus
		/// </summary>
		public override void Deinitialize()
		{
		}
		
		/// <summary>
		/// Updates the sound volume level of all loopable sounds in game so the user can adjust
		/// the volume level 'live' when sounds are playing
		/// </summary>
		private void UpdateAllLoopableSoundsVolume()
		{
			//in-game
			MatchemGame castedGame = ((MatchemGame)game);
            // Either state, or its looping sound, may be null; each update is skipped then.
            if (castedGame.StateGamePlay != null && castedGame.StateGamePlay.HeartBeat != null)
            {
                // Uses the 0–100 option value scaled to 0–1, e.g. 40 becomes 0.4.
                castedGame.StateGamePlay.HeartBeat.Volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
            }

            //main menu background state
            if (castedGame.StateMainMenuBackground != null && castedGame.StateMainMenuBackground.FireCracking != null)
            {
                castedGame.StateMainMenuBackground.FireCracking.Volume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100.0f;
            }
		}
	}	
}
