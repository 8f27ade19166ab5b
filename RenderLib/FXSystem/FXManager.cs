/*
 * Declares FXManager as a class with no members.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib.FXSystem
{
    public class FXManager
    {
    }
}
