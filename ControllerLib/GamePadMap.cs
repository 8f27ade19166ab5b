/*
 * Bundles the button, left-stick and right-stick binding arrays that ControllerManager reads each
 * update; each array must be non-null, and an empty one turns that input off.
 */
using Microsoft.Xna.Framework.Input;

namespace ControllerLib
{
    public sealed class GamePadMap
    {
        internal GamePadMapButton[] Buttons;
        internal GamePadMapLeftAnalog[] AnalogLeft;
        internal GamePadMapRightAnalog[] AnalogRight;

        public GamePadMap(GamePadMapButton[] buttons, GamePadMapLeftAnalog[] analogLeft, GamePadMapRightAnalog[] analogRight)
        {
            Buttons = buttons;
            AnalogLeft = analogLeft;
            AnalogRight = analogRight;
        }
    }
}
