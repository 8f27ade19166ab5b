/*
 * Repeat intervals: with Never (infinity) a binding fires only on a fresh press, and with Always
 * (zero) it fires on every update.
 */
namespace ControllerLib
{
    public sealed class RepeatInfo
    {
        public RepeatInfo() { }

        public static readonly double Never = double.PositiveInfinity;
        public static readonly double Always = 0;
    }
}
