/*
 * Game input actions; the trailing Count equals nine, the number of actions before it.
 */
namespace Matchem
{
    internal enum GameAction
    {        
        Menu,
        Select,
        Back,
        Up,
        Down,
        Left,
        Right,
        Fireplace,
        Buy,
        Count
    }
}
