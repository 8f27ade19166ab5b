using System;
using Microsoft.Xna.Framework;
using System.Xml; // needed to read XmlReader


using ComponentLib.ComponentSystem;

using ControllerLib;

namespace ComponentLib.Components
{
    /// <summary>
    /// Implementation of the ICmpControllable interface.
    /// </summary>
    public sealed class CmpControllable : ICmpControllable
    {
        // declare static fields and functions
        #region static
        private static ComponentType mType = ComponentType.Controllable;

        /// <summary>
        /// In the game initialization step, each component
        /// has to register its component type information
        /// with the game object manager. A factory-method
        /// <see cref="Create"/> and a shutdown mehtod
        /// <see cref="Clean"/> gets registered.
        /// </summary>
        public static void RegisterComponentTypeInfo() {
            ICmpControllable.RegisterInterface(mType);
            GameObjectManager go = GameObjectManager.Instance;
            go.RegisterComponentTypeInfo(mType, Create, Clean);
            go.SubscribeToMessage(mType, MessageType.Update);
        }

        /// <summary>
        /// The factory-method called by the object manager.
        /// See <see cref="RegisterComponentTypeInfo"/>.
        /// </summary>
        public static IComponent Create(int object_name_hash) {
            return new CmpControllable(object_name_hash);
        }

        /// <summary>
        /// Called by the object manager when the game object
        /// shuts down.
        /// </summary>
        public static void Clean(IComponent component) {
        }
        #endregion

        // declare instance fields and functions
        #region instance
        /// <summary>
        /// Initializes a new instance of this component with the
        /// component factory <see cref="Create"/>.
        /// </summary>
        private CmpControllable(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        private CmpControllable() { }

        /// <summary>
        /// Stays PlayerIndex.One, the enum default, unless the XML sets GamePadIndex.
        /// </summary>
        private PlayerIndex mGamePadIndex;
        public override PlayerIndex GamePadIndex
        {
            get { return mGamePadIndex; }
            set { mGamePadIndex = value; }
        }

        /// <summary>
        /// A bool that decides whether or not the LocalPlayerGameObject
        /// is being controlled
        /// </summary>
        private bool mBeingControlled;
        public override bool BeingControlled
        {
            get { return mBeingControlled; }
            set { mBeingControlled = value; }
        }
        /// <summary>
        /// Initialize the internal state of this component with
        /// data from the XML input file. The XmlReader points to
        /// the XML element that corresponds from this component.
        /// </summary>
        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpControllable), node);
        }

        public override ComponentType Type
        {
            get { return mType; }
        }

        /// <summary>
        /// Receives the update message, polls the controller state
        /// and updates the game object while it is being controlled.
        /// All other messages were not subscribed to and will be
        /// ignored here.
        /// </summary>
        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    // Polling on every update means control follows the pad's registration with
                    // ControllerManager and the state of the other Controllable components.
                    PollControllerState();  // determine whether this game pad controls the object
                    if (mBeingControlled)
                    {
                        Update();
                    }
                    else
                    {
                        // When not controlled, Update is skipped and the message is reported as
                        // ignored.
                        return MessageResult.Ignored;
                    }

                    break;
                default:
                    return MessageResult.Ignored;
            }
            return MessageResult.OK;
        }
        #endregion

        #region Custom funcs
        /// <summary>
        /// A function that queryies all instances of CmpControllable to 
        /// determine if the passed-in CmpControllable.PlayerIndex is already
        /// being controlled, as well as if the GamePadIndex is Active
        /// </summary>
        public void PollControllerState()
        {
            System.Collections.IDictionaryEnumerator e = 
                GameObjectManager.Instance.GetComponents(ComponentType.Controllable);

            // A pad counts as taken only if another Controllable already holds it with the same
            // GamePadIndex. The other flags come from those components' own last poll, so
            // whichever component polled first while the pad was free keeps it.
            bool ActiveAlready = false;
            while (e.MoveNext())
            {
                ICmpControllable target = e.Value as ICmpControllable;
                // Entries that are not ICmpControllable are skipped. This component is excluded so
                // that its own flag from the last poll cannot block itself.
                if (target != null && target != this && target.BeingControlled)
                {
                    if (target.GamePadIndex == this.mGamePadIndex)
                    {
                        ActiveAlready = true;
                    }
                }
            }
            // Control also requires the pad to be in ActivePlayerIndices, so deregistering a pad
            // (for example on sign-out) releases control at the next poll.
            if (ControllerManager.Instance.ActivePlayerIndices.Contains(mGamePadIndex) && !ActiveAlready)
            {
                mBeingControlled = true;
            }
            else
            {
                mBeingControlled = false;
            }
        }
        public void Update()
        {
            Vector3 PositionVector = Vector3.Zero;
            ICmpEntity et = Entity;
            et.Position = PositionVector;
        }
        #endregion
    }


}
