namespace RenderLib.Node2D
{
    /// <summary>
    /// The 2D layers, back to front: each starts at its own depth (Settings.Node2DStartDepth).
    /// </summary>
    public enum Layer
    {
        /// <summary>
        /// These values index Node2DStartDepth and the Renderer's per-layer depths, so their order
        /// matters.
        /// </summary>
        Background,
        Middle,
        Foreground
    }
}
