using System;
using Microsoft.Xna.Framework; // needed for Vector3
using System.Xml; // needed to read XmlReader

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    /// <summary>
    /// Implementation of the ICmpMovable interface.
    /// </summary>
    public sealed class CmpMovable : ICmpMovable
    {
        // declare static fields and functions
        #region static
        private static ComponentType mType = ComponentType.Movable;

        /// <summary>
        /// The factory-method called by the object manager.
        /// See <see cref="RegisterComponentTypeInfo"/> and
        /// the constructor.
        /// </summary>
        public static IComponent Create(int object_name_hash) {
            return new CmpMovable(object_name_hash);
        }

        /// <summary>
        /// Called by the object manager when the game object
        /// shuts down.
        /// </summary>
        public static void Clean(IComponent component) {
        }

        /// <summary>
        /// In the game initialization step, each component
        /// has to register its component type information
        /// with the game object manager. A factory-method
        /// <see cref="Create"/> and a shutdown mehtod
        /// <see cref="Clean"/> gets registered.
        /// Here, we also declare that this component
        /// is interested in receiving the message
        /// <see cref="ComponentSystem.MessageType.Update"/>.
        /// </summary>
        public static void RegisterComponentTypeInfo() {    
            ICmpMovable.RegisterInterface(mType);
            GameObjectManager go = GameObjectManager.Instance;
            go.RegisterComponentTypeInfo(mType, Create, Clean);
            // Update is the only subscribed message. HandleMessage answers every other message
            // with Ignored.
            go.SubscribeToMessage(mType, MessageType.Update);
        }
        #endregion

        // declare instance fields and functions
        #region instance
        private bool active;
        /// <summary>
        /// Set/Get the velocity (3D vector in space of the game
        /// world) of movement.
        /// </summary>
        private Vector3 velocity;
        public override Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public override ComponentType Type
        {
            get { return mType; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Initializes a new instance of this component with the
        /// component factory <see cref="Create"/>.
        /// </summary>
        private CmpMovable(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        /// <summary>
        /// Initialize the internal state of this component with
        /// data from the XML input file. The XmlReader points to
        /// the XML element that corresponds from this component.
        /// </summary>
        public override void Init(XmlReader node) {
            // Names are matched by hash code instead of string comparison. Both sides are hashed
            // in the same run, so the values match, but two different names with equal hashes
            // would take the same branch.
            int velocity_hash = "velocity".GetHashCode();
            int active_hash = "active".GetHashCode();
            // Each pass handles one child element and stops at the end element that closes this
            // component's element, or at the end of input.
            while (node.Read() && node.NodeType != XmlNodeType.EndElement)
            {
                // GetAttribute returns null when a child has no "name" attribute, and the
                // GetHashCode call below then throws.
                string attr = node.GetAttribute("name");
                int attr_hash = attr.GetHashCode();
                // Moves from the element to its content so the value is read from the text.
                node.Read();

                if (velocity_hash == attr_hash)
                {
                    ReadVector3(ref velocity, node);
                }
                else if (active_hash == attr_hash)
                {
                    // Accepts XML boolean text such as true, false, 1 or 0. Any other text throws.
                    active = node.ReadContentAsBoolean();
                }
                // all other value of the node will not be handled.
                else
                {
                    // Skips a child with an unknown name as a whole, so the loop resumes at the
                    // next sibling.
                    node.Skip();
                }                
            }
        }

        /// <summary>
        /// Receives the update message.
        /// All other messages were not subscribed to and will be
        /// ignored here.
        /// </summary>
        public override MessageResult HandleMessage(MessageType msg,
                                                    object msg_param) {
            // Update is answered with OK so the sender sees it as received.
            switch (msg)
            {
                case MessageType.Update:
                    break;
                default:
                    return MessageResult.Ignored;
            }
            return MessageResult.OK;
        }
        #endregion
    }
}
