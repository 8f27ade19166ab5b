/*
 * Fixed layout and colour values for the in-game menu: menu items start 20 pixels right of the
 * screen's horizontal centre at height 300, with 10 pixels between items, and the selected item is
 * red while the others are white.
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
    internal static class InGameMenuScreen
    {
        /// <summary>
        /// Both labels reuse the title screen's centre, so moving
        /// TitleIntroScreen.MatchemPositionCenter moves the pause and menu labels too.
        /// </summary>
        internal static readonly Vector2 PausePositionCenter = TitleIntroScreen.MatchemPositionCenter;
        internal static readonly Vector2 MenuLabelPositionCenter = TitleIntroScreen.MatchemPositionCenter;
        internal static readonly Vector2 TopMenuItemPositionCenter = new Vector2(Global.CenterWidth + 20, 300);
        internal static readonly float MenuItemVerticalSpacing = 10;
        internal static readonly Color SelectedMenuItemColour = new Color(255, 0, 0, 255);
        internal static readonly Color UnselectedMenuItemColour = new Color(255, 255, 255, 255);
    }
}
