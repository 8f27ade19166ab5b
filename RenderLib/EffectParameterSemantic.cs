namespace RenderLib
{
    /// <summary>
    /// The effect parameter semantics the Renderer sets; those up to ViewportSize are RenderLib's.
    /// </summary>
    public enum EffectParameterSemantic
    {
        /// <summary>
        /// Names are hashed as strings to match effect semantics. Values must stay 0-11 in this
        /// order.
        /// </summary>
        CAMERAPOS,
        WORLD,
        WORLDINVERSE,
        VIEWPROJECTION,
        VIEW,
        PROJECTION,
        WORLDVIEWPROJECTION,
        LIGHTPOSITION,
        LIGHTCOLOUR,
        LIGHTPARAM,
        QUADCONTROL,
        ViewportSize
    }

    public enum EffectParameterHandlerType
    {
        None,
        RenderLib
    }
}
