/*
 * Maps the curtain's open and closed states to its last and first animation frames.
 */
namespace MatchemRuntimeData
{
    public sealed class Curtain
    {
        public static readonly ThemeSprite CurtainOpen = ThemeSprite.CurtainAnim5;
        public static readonly ThemeSprite CurtainClosed = ThemeSprite.CurtainAnim0;
    }
}
