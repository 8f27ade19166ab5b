namespace SystemLib
{
    /// <summary>
    /// Update order of the game components: input first, then AI, then the game states.
    /// </summary>
    public static class ComponentUpdateOrder
    {
        public const int Controller = 0;
        public const int AI = 1;
        public const int GameState = 2;
    }

    /// <summary>
    /// The game states are the only entry, drawn at order 0.
    /// </summary>
    public static class ComponentDrawOrder
    {
        public const int GameState = 0;
    }
}
