/*
 * Layout constants for the game's screens, grouped in one static class per screen and mostly
 * derived from the 1280 by 720 screen size in Global. Fields are static readonly, so each class
 * computes them once when it is first touched, and several classes reuse another's values. For
 * example, the title position is shared by the splash, menu, options, credits and top scores
 * screens. The SplashScreen border rectangles and thresholds drive the looping border strips that
 * MainMenuBackgroundState animates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

 

namespace Matchem.Settings
{
    static class Global
    {
        /// <summary>
        /// All other Global values derive from this size, which puts the centre at (640, 360).
        /// Static readonly initializers run in textual order, so a field moved above this line
        /// would read a zero vector.
        /// </summary>
        static internal readonly Vector2 ScreenDimension = new Vector2(1280, 720);
        static internal readonly float CenterWidth = Global.ScreenDimension.X / 2;
        static internal readonly float CenterHeight = Global.ScreenDimension.Y / 2;
        static internal readonly Vector2 ScreenCenter = new Vector2(Global.CenterWidth, Global.CenterHeight);
        /// <summary>
        /// The safe zone margin is 10% of each axis: left 128 and right 1152 on X, top 72 and
        /// bottom 648 on Y.
        /// </summary>
        static internal readonly float SafeZoneLeft = Global.ScreenDimension.X * 0.1f;
        static internal readonly float SafeZoneRight = Global.ScreenDimension.X - Global.SafeZoneLeft;
        static internal readonly float SafeZoneTop = Global.ScreenDimension.Y * 0.1f;
        static internal readonly float SafeZoneBottom = Global.ScreenDimension.Y - Global.SafeZoneTop;
        internal static readonly float flameYOffset = -5;
        internal static readonly float flameXOffset = -32;
    }
    static class TitleIntroScreen
    {
        static internal readonly Vector2 LogoPositionCenter = Global.ScreenCenter; 
        static internal readonly Vector2 PresentsPositionCenter = Global.ScreenCenter;
        static internal readonly Color   PresentsColour = Color.Yellow;
        /// <summary>
        /// Sits 20 pixels right of centre at (660, 150); splash, main menu, options, credits and
        /// top scores reuse this point.
        /// </summary>
        static internal readonly Vector2 MatchemPositionCenter = new Vector2(Global.CenterWidth + 20, 150);
    }

    static class SplashScreen
    {
        static internal readonly Vector2 MatchemPositionCenter = TitleIntroScreen.MatchemPositionCenter;
        static internal readonly Vector2 PressPositionCenter = new Vector2(Global.CenterWidth + 20, 250);
        static internal readonly Color PressColour = new Color(128, 255, 0);
        /// <summary>
        /// Each lead strip is 56 pixels thick. Side strips use the screen height, 720, as their
        /// length because the main menu background draws them rotated a quarter turn. Lead
        /// rectangles start on screen, e.g. left at Y 360 and bottom at X 640.
        /// </summary>
        internal static readonly Rectangle TopBorderRect            = new Rectangle(0, 0, (int)Global.ScreenDimension.X, 56);
        internal static readonly Rectangle LeftBorderRect           = new Rectangle(28, (int)Global.ScreenDimension.Y / 2, (int)Global.ScreenDimension.Y, 56);
        internal static readonly Rectangle RightBorderRect          = new Rectangle((int)Global.ScreenDimension.X - 28, (int)Global.ScreenDimension.Y / 2, (int)Global.ScreenDimension.Y, 56);
        internal static readonly Rectangle BottomBorderRect         = new Rectangle((int)Global.ScreenDimension.X / 2, (int)Global.ScreenDimension.Y - 28, (int)Global.ScreenDimension.X, 56);
        /// <summary>
        /// Each trailing strip starts exactly one strip length behind its lead, e.g. top at X -1280
        /// versus 0 and left at Y 1080 versus 360, so together they form a continuous moving line.
        /// </summary>
        internal static readonly Rectangle TrailingTopBorderRect    = new Rectangle(-(int)Global.ScreenDimension.X, 0, (int)Global.ScreenDimension.X, 56);
        internal static readonly Rectangle TrailingLeftBorderRect   = new Rectangle(28, (int)(Global.ScreenDimension.Y * 1.5f), (int)Global.ScreenDimension.Y, 56);
        internal static readonly Rectangle TrailingRightBorderRect  = new Rectangle((int)Global.ScreenDimension.X - 28, -(int)Global.ScreenDimension.Y / 2, (int)Global.ScreenDimension.Y, 56);
        internal static readonly Rectangle TrailingBottomBorderRect = new Rectangle((int)(Global.ScreenDimension.X * 1.5f), (int)Global.ScreenDimension.Y - 28, (int)Global.ScreenDimension.X, 56);
        /// <summary>
        /// When a lead strip passes its threshold, both strips are reset. Each threshold is one
        /// strip length from the lead's start (top 0 to 1280, left 360 to -360, right 360 to 1080,
        /// bottom 640 to -640), which is where the trailing strip reaches the lead's start, so the
        /// jump does not show.
        /// </summary>
        internal static readonly int         TopBorderThreshold      = (int)Global.ScreenDimension.X;
        internal static readonly int        LeftBorderThreshold     = -(int)Global.ScreenDimension.Y / 2;
        internal static readonly int        RightBorderThreshold    = (int)(Global.ScreenDimension.Y * 1.5f);
        internal static readonly int        BottomBorderThreshold   = -(int)Global.ScreenDimension.X / 2;
        /// <summary>
        /// Pivot for the rotated border draws; its Y of 28 is half the 56-pixel strip thickness,
        /// matching the 28-pixel inset of the side and bottom strips.
        /// </summary>
        internal static readonly Vector2    BorderOrigin            = new Vector2(640, 28);
        
    }

    static class MainMenuScreen
    {
        static internal readonly Vector2 MatchemPositionCenter = SplashScreen.MatchemPositionCenter;
        static internal readonly Vector2 TopMenuItemPositionCenter = new Vector2(Global.CenterWidth + 20, 305);
        static internal readonly float MenuItemVerticalSpacing = 15;
        static internal readonly Color SelectedMenuItemColour = new Color(255, 0, 0, 255);
        static internal readonly Color UnselectedMenuItemColour = new Color(255, 255, 255, 255);
        static internal readonly Vector2 Left_Flare_Pos = new Vector2(290, 103);
        static internal readonly Vector2 Right_Flare_Pos = new Vector2(850, 93);
    }

    static class StageSelectionScreen
    {
        static internal readonly Vector2 ThumbNailPositionCenter = new Vector2 (Global.CenterWidth + 20, 270);
    }

    static class GamePlayScreen
    {
        static internal readonly float ScaleLargeSize = 2.0f;
        static internal readonly float StandardSize = 0.5f;
        static internal readonly float ScaleTinySize = 0.45f;
        static internal readonly Vector2 ScoreInfoPos = new Vector2(990.0f, 458.0f);
        static internal readonly Vector2 ChapterPos = new Vector2(990.0f, 450.0f + 100.0f);
        static internal readonly Vector2 TeddyPosition = new Vector2(960.0f, 0.0f);
        /// <summary>
        /// The playable area spans from the safe-zone corner (128, 72) to (960, 648), stopping at
        /// TeddyPosition.X.
        /// </summary>
        static internal readonly Vector2 GameAreaLeftTop = new Vector2(Global.SafeZoneLeft, Global.SafeZoneTop);
        static internal readonly Vector2 GameAreaRightBottom = new Vector2(TeddyPosition.X, Global.SafeZoneBottom );
        static internal readonly Vector2 CellSpacing = new Vector2(5, 5);
        static internal readonly int AvatarHoverPercentFromCellBottom = 5;
        static internal readonly float AvatarSizePercentInCell = 80;
        static internal readonly int CurtainAnimationSpeed = 350;
        static internal readonly int[] TeddyAnimationSpeed = { 150, 400}; // {From relaxed to mouth open, from mouth open to relaxed}
        static internal readonly Vector2 PotBottomCenter = new Vector2(1080, 300);
        /// <summary>
        /// The multiplier text sits 100 pixels right of the score info at (1090, 458), and
        /// StandPosition works out to (950, 290), offset from the pot's bottom centre.
        /// </summary>
        static internal readonly Vector2 MultiplierTextPosition = new Vector2(ScoreInfoPos.X + 100.0f, ScoreInfoPos.Y);
        static internal readonly Vector2 StandPosition = new Vector2(PotBottomCenter.X - 130, PotBottomCenter.Y - 10);
    }

    static class OptionsMenuScreen
    {
        static internal readonly Vector2 OptionsPositionCenter = TitleIntroScreen.MatchemPositionCenter;
        static internal readonly Vector2 TopMenuItemPositionCenter = new Vector2(Global.CenterWidth + 20, 305);
        static internal readonly float MenuItemVerticalSpacing = 10;
        static internal readonly Color SelectedMenuItemColour = MainMenuScreen.SelectedMenuItemColour;
        static internal readonly Color UnselectedMenuItemColour = MainMenuScreen.UnselectedMenuItemColour;
    }

    static class CreditsScreen
    {
        static internal readonly Vector2 CreditsPositionCenter = TitleIntroScreen.MatchemPositionCenter;
        static internal readonly Vector2 TopNamePositionCenter = new Vector2(Global.CenterWidth + 20, 280);
        static internal readonly float NameVerticalSpacing = 0;
        static internal readonly Color NameColour = new Color(255, 255, 255, 255);
        /// <summary>
        /// Entries are content asset paths, not display text; each names a sprite under
        /// sprites\TEXT except the logo entry.
        /// </summary>
        static internal readonly string[] CreditsCore = { "sprites\\TEXT\\CoreCredit1", "sprites\\TEXT\\CoreCredit2",
            "sprites\\TEXT\\CoreCredit3", "sprites\\TEXT\\CoreCredit4", "sprites\\TEXT\\CoreCredit5", "sprites\\TEXT\\CoreCredit6" };
        static internal readonly string[] CreditsSpecialThanks = { "sprites\\TEXT\\ThanksCredit1", "sprites\\TEXT\\ThanksCredit2",
            "sprites\\TEXT\\ThanksCredit3", "sprites\\TEXT\\Netherworld", "sprites\\TEXT\\incompetech" };
        static internal readonly string[] CreditsMusic = { "sprites\\TEXT\\Solo", "sprites\\TEXT\\MusicCredit1", "sprites\\TEXT\\MusicCreditWeb" };
        static internal readonly string[] CreditsLogo = { "sprites\\titlelogo", "sprites\\TEXT\\com" };
    }

    static class TopScoresScreen
    {
	    static internal readonly Vector2 TopScoresPositionCenter        = TitleIntroScreen.MatchemPositionCenter;
		static internal readonly Vector2 FirstRankNumberRightTop	    = new Vector2(300,200);
	    static internal readonly float PixelToNameFromRankNumber	    = 20;
	    static internal readonly float PixelToScoreFromRankNumber	    = 500;
	    static internal readonly float ListVerticalSpacing				= 10;
	    /// <summary>
	    /// Rank, name and score colours are half transparent with alpha 128, while NewRecordColour
	    /// is opaque white.
	    /// </summary>
	    static internal readonly Color RankColour						= new Color(255,0,0,128);
	    static internal readonly Color NameColour						= new Color(0,255,0,128);
	    static internal readonly Color ScoreColour						= new Color(0,0,255,128);
	    static internal readonly Color NewRecordColour					= new Color(255,255,255,255);
    }
}
