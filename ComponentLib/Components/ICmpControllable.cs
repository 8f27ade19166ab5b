/*
 * Base for gamepad-driven components: registers the Controllable interface and requires subclasses
 * to expose which PlayerIndex they read and whether they are being controlled.
 */
using System.Xml.Serialization;

using ComponentLib.ComponentSystem;
using Microsoft.Xna.Framework;

namespace ComponentLib.Components
{
    public abstract class ICmpControllable : IComponent
    {
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;
            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.Controllable, comp_type);
        }

        public abstract PlayerIndex GamePadIndex { get; set; }
        public abstract bool BeingControlled { get; set; }
    }
}
