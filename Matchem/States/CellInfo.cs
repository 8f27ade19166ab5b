/*
 * Holds one cell's state, draw rectangle, curtain animation with time to its next frame, and
 * content value.
 */
using Microsoft.Xna.Framework;
using MatchemRuntimeData;
namespace Matchem.States
{
    internal struct CellInfo
    {
        internal CellState State;
        internal Rectangle DrawRegion;

        internal ThemeSprite CurrentCurtainAnim;
        internal int MilliToNextAnimFrame;

        internal int Contents;
    }
}
