using ControllerLib;
using Microsoft.Xna.Framework.Input;

namespace Matchem
{
	/// <summary>
	///		Holds the default game pad mappings for the menus and for gameplay
	///		on the Xbox 360 GamePad
	/// </summary>
	sealed class GameControllerActions
	{
		#region MainMenu
		public static readonly GamePadMap GamePadMapMainMenu = new GamePadMap
		(
			// Button actions
			new GamePadMapButton[]
			{
				new GamePadMapButton((int)MainMenuButtons.Ok, Buttons.A, ButtonState.Pressed, RepeatInfo.Never),
				new GamePadMapButton((int)MainMenuButtons.Back, Buttons.B, ButtonState.Pressed, RepeatInfo.Never),
				new GamePadMapButton((int)MainMenuButtons.MoveUp, Buttons.DPadUp, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.MoveDown, Buttons.DPadDown, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.Decrement, Buttons.DPadLeft, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.Increment, Buttons.DPadRight, ButtonState.Pressed, 0.25f),
                new GamePadMapButton((int)MainMenuButtons.Decrement, Buttons.LeftTrigger, ButtonState.Pressed, 0.25f),
                new GamePadMapButton((int)MainMenuButtons.Increment, Buttons.RightTrigger, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.Decrement, Buttons.LeftShoulder, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.Increment, Buttons.RightShoulder, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.ExitGame, Buttons.Back, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)MainMenuButtons.GoToOptions, Buttons.Y, ButtonState.Pressed, RepeatInfo.Never),
			},

			new GamePadMapLeftAnalog[]
			{
				new GamePadMapLeftAnalog((int)MainMenuButtons.MoveUp, AnalogDirection.Up, AnalogInput.Trigger, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)MainMenuButtons.Increment, AnalogDirection.Right, AnalogInput.Trigger, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)MainMenuButtons.MoveDown, AnalogDirection.Down, AnalogInput.Trigger, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)MainMenuButtons.Decrement, AnalogDirection.Left, AnalogInput.Trigger, 0.90f, 0.2f),
			}
		);
		#endregion MainMenu

		#region GamePlay/GameCompleted/GameOver
		public static readonly GamePadMap GamePadMapGamePlay = new GamePadMap
		(
			// Button actions
			new GamePadMapButton[]
			{
				new GamePadMapButton((int)GamePlayButtons.Pause, Buttons.Start, ButtonState.Pressed, RepeatInfo.Never),
				new GamePadMapButton((int)GamePlayButtons.MoveUp, Buttons.DPadUp, ButtonState.Pressed, 0.25f),
                new GamePadMapButton((int)GamePlayButtons.MoveDown, Buttons.DPadDown, ButtonState.Pressed, 0.25f),
				new GamePadMapButton((int)GamePlayButtons.MoveLeft, Buttons.DPadLeft, ButtonState.Pressed, 0.25f),
                new GamePadMapButton((int)GamePlayButtons.MoveRight, Buttons.DPadRight, ButtonState.Pressed, 0.25f),
                new GamePadMapButton((int)GamePlayButtons.Ok, Buttons.A, ButtonState.Pressed, RepeatInfo.Never),
				new GamePadMapButton((int)GamePlayButtons.Back, Buttons.B, ButtonState.Pressed, RepeatInfo.Never)
			},

			new GamePadMapLeftAnalog[]
			{
				new GamePadMapLeftAnalog((int)GamePlayButtons.MoveUp, AnalogDirection.Up, AnalogInput.Trigger, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GamePlayButtons.MoveRight, AnalogDirection.Right, AnalogInput.Trigger, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GamePlayButtons.MoveDown, AnalogDirection.Down, AnalogInput.Trigger, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GamePlayButtons.MoveLeft, AnalogDirection.Left, AnalogInput.Trigger, 0.55f, 0.2f),
			}
		);		
		#endregion GamePlay/GameCompleted/GameOver
	}
}
