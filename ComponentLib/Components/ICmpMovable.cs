/*
 * Abstract base for components with a read-write Velocity. RegisterInterface files a subclass's
 * ComponentType under InterfaceID.Movable, so the manager's QueryInterface and
 * GetComponents(InterfaceID) can find it.
 */
using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public abstract class ICmpMovable : IComponent
    {
        // All movable components must provide these
        public abstract Vector3 Velocity
        {
            get;
            set;
        }
        // IMovable-specific logic
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager.Instance.RegisterInterfaceWithComponent(InterfaceID.Movable, comp_type);
        }
    }
}
