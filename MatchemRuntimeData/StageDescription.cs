using Microsoft.Xna.Framework;

namespace MatchemRuntimeData
{
    /// <summary>
    /// T only types ThumbNail, the image drawn in the stage select list.
    /// </summary>
    public sealed class StageDescription<T>
    {
        /// <summary>
        /// Name of the stage
        /// </summary>
        public string Name;

        /// <summary>
        /// Left unset, this defaults to Easy, the first Difficulty value.
        /// </summary>
        public Difficulty Difficulty;

        /// <summary>
        /// A stage is made up of beats. While playing a stage this is how long each
        /// beat lasts in milliseconds.
        /// </summary>
        public int BeatTimeInMilli;

        /// <summary>
        /// This is the total number of chances awarded to the players for guessing the
        /// correct word at the start of a stage.
        /// </summary>
        public int NumberOfChances;

        /// <summary>
        /// Defaults to Vector4.One, all four components 1, when a stage sets no colour.
        /// </summary>
        public Vector4 ThemeColour = Vector4.One;
        /// <summary>
        /// This string identifies the theme to which the level belongs.
        /// </summary>
        public string PackName;

        /// <summary>
        /// The texture that gets drawn for the corresponding stage in the stage select list.
        /// </summary>
        public T ThumbNail;
        /// <summary>
        /// Marks the stage as free content.
        /// </summary>
        public bool FreeContent;
    }
}
