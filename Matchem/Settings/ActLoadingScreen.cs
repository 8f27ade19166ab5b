/*
 * Holds one fixed screen coordinate, (900, 500), named for the teddy on the act loading screen;
 * being static readonly, it is set once and can't be reassigned.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

using ControllerLib;
using GameplayLib;
using RenderLib;
using AssetLib;

using ComponentLib;
using MatchemRuntimeData;
#endregion

namespace Matchem.Settings
{
    internal static class ActLoadingScreen
    {
        internal static readonly Vector2 TeddyPosition = new Vector2(900, 500);

    }
}
