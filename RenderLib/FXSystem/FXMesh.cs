/*
 * Declares FXMesh as an FXInertSystem subclass with no members of its own.
 */
using Microsoft.Xna.Framework;

namespace RenderLib.FXSystem
{
    public class FXMesh : FXInertSystem
    {
    }
}
