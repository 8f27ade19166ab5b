/*
 * Same layout as the left-stick binding, but ControllerManager checks these entries against the
 * right thumbstick, and only the first entry's RepeatInterval gates sampling of the whole stick.
 */
namespace ControllerLib
{
    public struct GamePadMapRightAnalog
    {
        public int GameAction;
        public AnalogInput HardwareInput;

        public AnalogDirection Direction;
        public float Sensitivity;
        public double RepeatInterval;

        public GamePadMapRightAnalog(int game_action, AnalogInput hw_input, float sensitivity, double repeat_interval)
            : this(game_action, AnalogDirection.No_State_Triggers, hw_input, sensitivity, repeat_interval) { }

        public GamePadMapRightAnalog(int game_action, AnalogDirection direction, AnalogInput hw_input, float sensitivity, double repeat_interval)
        {
            GameAction = game_action;
            HardwareInput = hw_input;
            Direction = direction;
            Sensitivity = sensitivity;
            RepeatInterval = repeat_interval;
        }
    }
}
