// Stand-in for the Xbox 360 avatar system (Microsoft.Xna.Framework.GamerServices avatar types),
// which MonoGame does not have: an avatar description is its bytes.
namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class AvatarDescription
    {
        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        public byte[] Description { get; private set; }
    }
}
