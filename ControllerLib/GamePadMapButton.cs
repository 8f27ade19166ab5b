/*
 * Binds one hardware button to a game action index, with the button state that fires it and the
 * number of seconds between repeats while that state is held.
 */
using Microsoft.Xna.Framework.Input;

namespace ControllerLib
{
    public struct GamePadMapButton
    {
        public int GameAction;
        public Buttons HardwareInput;

        public ButtonState Trigger;
        public double RepeatInterval;
        public bool IncreasingRepeat;

        public GamePadMapButton(int game_action, Buttons hw_button, ButtonState trigger, double repeat_interval, bool increasing_repeat)
        {
            GameAction = game_action;
            HardwareInput = hw_button;
            RepeatInterval = repeat_interval;
            Trigger = trigger;
            IncreasingRepeat = increasing_repeat;
        }
    }
}
