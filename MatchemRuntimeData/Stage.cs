using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace MatchemRuntimeData
{
    /// <summary>
    /// This is a container for stage resources. Whenever we load a stage, this is what
    /// gets loaded into memory.
    /// </summary>
    public sealed class Stage<T, S>
    {
        /// <summary>
        /// Stores the avatar image data for the players.
        /// </summary>
        public List<byte[]> AvatarBytes;

        public T[] Sprites;

        /// <summary>
        /// Kept out of content serialization, so loading a stage never fills this array from the
        /// stage data.
        /// </summary>
        [ContentSerializerIgnore]
        public AvatarDescription[] AvatarDescriptions;

        public S CurtainOpenSound;
    }
}
