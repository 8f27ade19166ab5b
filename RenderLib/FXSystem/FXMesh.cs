using Microsoft.Xna.Framework;

namespace RenderLib.FXSystem
{
    public partial class FXMesh : FXInertSystem
    {
    }
}
