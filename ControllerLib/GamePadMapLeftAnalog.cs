/*
 * Defines stick bindings. Each entry maps a thumbstick direction pushed past a sensitivity
 * threshold to a game action. An entry with No_State_Triggers only samples the position.
 */
namespace ControllerLib
{
    public enum AnalogInput
    {
        Left = 1,
        Right,
    }

    public enum AnalogDirection
    {
        /// <summary>
        /// An entry with this direction sets no flag: the manager only records the stick position
        /// and restarts the stick's timer.
        /// </summary>
        No_State_Triggers,
        Up,
        Right,
        Down,
        Left
    }

    public struct GamePadMapLeftAnalog
    {
        public int GameAction;
        public AnalogInput HardwareInput;

        public AnalogDirection Direction;
        public float Sensitivity;
        public double RepeatInterval;

        /// <summary>
        /// Shorthand for a position-only binding.
        /// </summary>
        public GamePadMapLeftAnalog(int game_action, AnalogInput hw_input, float sensitivity, double repeat_interval)
            : this(game_action, AnalogDirection.No_State_Triggers, hw_input, sensitivity, repeat_interval) { }

        public GamePadMapLeftAnalog(int game_action, AnalogDirection direction, AnalogInput hw_input, float sensitivity, double repeat_interval)
        {
            GameAction = game_action;
            HardwareInput = hw_input;
            Direction = direction;
            Sensitivity = sensitivity;
            RepeatInterval = repeat_interval;
        }
    }
}
