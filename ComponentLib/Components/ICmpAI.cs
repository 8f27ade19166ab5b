/*
 * Base for AI components: registers the AI interface and holds the priority, target name and
 * target hash that AI behaviours share, plus an abstract Commit step.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public abstract class ICmpAI : IComponent
    {
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;

            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.AI, comp_type);
        }

        public Priority Priority { get; set; }
        public string TargetName { get; set; }
        /// <summary>
        /// Stays -1 until CalcHash or a subclass sets it.
        /// </summary>
        protected int mTargetObjectHash = -1;

        public void CalcHash() { mTargetObjectHash = TargetName.GetHashCode(); }

        public abstract void Commit(object msg_param);
    }
}
