/*
 * Text and positions for the lost-state screen: separate messages for the new-high-score and
 * no-new-high-score outcomes, labels for new, old, existing and current scores, and a parting
 * message. Text is laid out from an origin at (600, 50), and the A-button sits at (700, 450).
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ControllerLib;
using GameplayLib;
using RenderLib;
using AssetLib;

using ComponentLib;
using MatchemRuntimeData;
#endregion

namespace Matchem.Settings
{
    internal static class LostStateScreen
    {
        internal static readonly string CongratulationsMessage = "Congratulations!";
        internal static readonly string NewHighScoreMessage = "You've Earned a New High Score!";
        internal static readonly string NotHighScoreMessage = "No New High Score!";
        internal static readonly string PleaseTryagainMessage = "Please Try Again!";
        internal static readonly string NewHighScore = "New High Score";
        internal static readonly string OldHighScore = "Old High Score";
        internal static readonly string ExistingHighScore = "Existing High Score";
        internal static readonly string YourScore = "Your Score";
        /// <summary>
        /// The parting message is kept as two separate strings, 0 and 1, so each can be drawn as
        /// its own line.
        /// </summary>
        internal static readonly string PartingMessage0 = "Your work isn't over.";
        internal static readonly string PartingMessage1 = "More avatars are still trapped!";

        internal static readonly Vector2 TextOrigin = new Vector2(600, 50f);
        internal static readonly Vector2 ABtnPos = new Vector2(700, 450);
    }
}
