namespace MatchemRuntimeData
{
    /// <summary>
    /// This is the three levels of difficulty in Matchem
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }

    public enum ThemeSprite
    {
        CurtainAnim0,
        CurtainAnim1,
        CurtainAnim2,
        CurtainAnim3,
        CurtainAnim4,
        CurtainAnim5,
        Slot,
        /// <summary>
        /// Count is not a sprite; it equals the number of sprites above it, 7.
        /// </summary>
        Count
    }
}
