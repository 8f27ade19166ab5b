using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    // This interface allows for generic queries of "what is this object". Any object
    // that has a Description component can be queried with this interface. This is
    // similar to identifying an object by having a Controllable component because the
    // controllable component tells the game "this is player". The only difference is
    // that this component is more explicit about "thing named blah is health=10, cost=16"
    public abstract class ICmpDescription : IComponent
    {
        // IDescription-specific logic
        protected static void RegisterInterface(ComponentType comp_type)
        {
            // Once this is registered, a QueryInterface call with InterfaceID.Description finds
            // any component of this type on an object.
            GameObjectManager.Instance.RegisterInterfaceWithComponent(InterfaceID.Description, comp_type);
        }
    }
}
