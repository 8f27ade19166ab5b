/*
 * Defines two static, read-only controller mappings that turn Xbox 360 pad buttons and left-stick
 * directions into integer GameAction codes for the controller library: one for the menus and one
 * for gameplay. Each mapping is built once from three arrays (buttons, left stick, right stick)
 * and shared by every user of the class. Neither mapping binds the right stick; each passes an
 * empty array rather than null.
 */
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
		/// <summary>
		/// Several buttons share one action here: Left comes from the D-pad, the left trigger or
		/// the left shoulder, and Right likewise, so any of them moves the menu. Select, Back, Buy
		/// and Menu pass RepeatInfo.Never. The directions and Fireplace pass 0.25f in that position
		/// instead. The four stick entries pass 0.90f and 0.2f as their numeric settings.
		/// </summary>
		public static readonly GamePadMap GamePadMapMainMenu = new GamePadMap
		(
			// Button actions
			new GamePadMapButton[]
			{
				new GamePadMapButton((int)GameAction.Select, Buttons.A, ButtonState.Pressed, RepeatInfo.Never, false),
				new GamePadMapButton((int)GameAction.Back, Buttons.B, ButtonState.Pressed, RepeatInfo.Never, false),
				new GamePadMapButton((int)GameAction.Up, Buttons.DPadUp, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Down, Buttons.DPadDown, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Left, Buttons.DPadLeft, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Right, Buttons.DPadRight, ButtonState.Pressed, 0.25f, false),
                new GamePadMapButton((int)GameAction.Left, Buttons.LeftTrigger, ButtonState.Pressed, 0.25f, false),
                new GamePadMapButton((int)GameAction.Right, Buttons.RightTrigger, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Left, Buttons.LeftShoulder, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Right, Buttons.RightShoulder, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Fireplace, Buttons.Back, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Buy, Buttons.Y, ButtonState.Pressed, RepeatInfo.Never, false),
				new GamePadMapButton((int)GameAction.Menu, Buttons.Start, ButtonState.Pressed, RepeatInfo.Never, false),
			},

			new GamePadMapLeftAnalog[]
			{
				new GamePadMapLeftAnalog((int)GameAction.Up, AnalogDirection.Up, AnalogInput.Left, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)GameAction.Right, AnalogDirection.Right, AnalogInput.Left, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)GameAction.Down, AnalogDirection.Down, AnalogInput.Left, 0.90f, 0.2f),
				new GamePadMapLeftAnalog((int)GameAction.Left, AnalogDirection.Left, AnalogInput.Left, 0.90f, 0.2f),
			},

			new GamePadMapRightAnalog[0]
		);
		#endregion MainMenu

		#region GamePlay/GameCompleted/GameOver
		/// <summary>
		/// Used for gameplay and, by its region, the completed and game-over screens. It drops the
		/// trigger, shoulder, Back and Y bindings, so only the D-pad and left stick give
		/// directions. The stick's first numeric setting is 0.55f rather than the menu's 0.90f,
		/// while the second stays 0.2f.
		/// </summary>
		public static readonly GamePadMap GamePadMapGamePlay = new GamePadMap
		(
			// Button actions
			new GamePadMapButton[]
			{
				new GamePadMapButton((int)GameAction.Menu, Buttons.Start, ButtonState.Pressed, RepeatInfo.Never, false),
				new GamePadMapButton((int)GameAction.Up, Buttons.DPadUp, ButtonState.Pressed, 0.25f, false),
                new GamePadMapButton((int)GameAction.Down, Buttons.DPadDown, ButtonState.Pressed, 0.25f, false),
				new GamePadMapButton((int)GameAction.Left, Buttons.DPadLeft, ButtonState.Pressed, 0.25f, false),
                new GamePadMapButton((int)GameAction.Right, Buttons.DPadRight, ButtonState.Pressed, 0.25f, false),
                new GamePadMapButton((int)GameAction.Select, Buttons.A, ButtonState.Pressed, RepeatInfo.Never, false),
				new GamePadMapButton((int)GameAction.Back, Buttons.B, ButtonState.Pressed, RepeatInfo.Never, false)
			},

			new GamePadMapLeftAnalog[]
			{
				new GamePadMapLeftAnalog((int)GameAction.Up, AnalogDirection.Up, AnalogInput.Left, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GameAction.Right, AnalogDirection.Right, AnalogInput.Left, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GameAction.Down, AnalogDirection.Down, AnalogInput.Left, 0.55f, 0.2f),
                new GamePadMapLeftAnalog((int)GameAction.Left, AnalogDirection.Left, AnalogInput.Left, 0.55f, 0.2f),
			},

			new GamePadMapRightAnalog[0]
		);		
		#endregion GamePlay/GameCompleted/GameOver
	}
}
