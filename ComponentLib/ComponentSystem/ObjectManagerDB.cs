using System;
using System.Collections.Generic;

namespace ComponentLib.ComponentSystem 
{
    /// <summary>
    /// A callback function for each component type that
    /// will delete (cleanup) the internal state of a component.
    /// </summary>
    internal delegate void ComponentCleaner(IComponent component);

    /// <summary>
    /// Each component also has a factory method that 
    /// creates the component. This create method is
    /// in addition to the constructor. The create method
    /// is called at game intialization time only.
    /// The constructors are mainly called by the factory
    /// method.
    /// </summary>
    internal delegate IComponent ComponentCreator(int object_name_hash);

    /// <summary>
    /// Each component type must have a create and a delete function.
    /// These two function pointers are stored for each component
    /// type. The create function is necessary to create a component
    /// from a file (it's a factory function). The cleanup function
    /// is called to cleanup the component's internal state after the
    /// component is no longer needed. 
    /// </summary>
    internal struct ComponentTypeInfo
    {
        internal ComponentCreator mCreator;
        internal ComponentCleaner mCleaner;

        internal ComponentTypeInfo(ComponentCreator creator,
                                   ComponentCleaner cleaner)
        {
            mCreator = creator;
            mCleaner = cleaner;
        }
    }

    /// <summary>
    /// This class has convenience functions that make
    /// the code readable. This class is a database that holds
    /// all game objects of this game.
    /// </summary>
    internal sealed class ObjectManagerDB
    {
        public int MaxComponentTypesPerInterfaceID
        {
            get { return MAX_COMPONENT_TYPES_PER_INTERFACE_ID; }
        }
        /// <summary>
        /// This is the column count of the interface lookup table, so no more than four component
        /// types can be stored under one interface ID.
        /// </summary>
        internal const int MAX_COMPONENT_TYPES_PER_INTERFACE_ID = 4;

        public ObjectManagerDB() 
        {
            // Each slot is filled with Invalid because the enum's default value 0 is Entity, which
            // would look like a registered type.
            for (int i = 0; i < (int)InterfaceID.Count; ++i)
            {
                for (int j = 0; j < MAX_COMPONENT_TYPES_PER_INTERFACE_ID; ++j)
                {
                    mInterfaceIDToComponentTypes[i, j] = ComponentType.Invalid;
                }
            }
            // One dictionary is allocated per component type here, so Reset can Clear every entry
            // without null checks.
            for (int i = 0; i < (int)ComponentType.Count; ++i)
            {
                mComponentTypeToComponents[i] = new Dictionary<int, IComponent>();
            }
            Reset();
           
        }

        /// <summary>
        /// Removes all components of every component type.
        /// </summary>
        internal void Reset()
        {
            // Only the component dictionaries are emptied. Type infos, the interface table and
            // subscriptions are kept.
            for (int i = 0; i < (int)ComponentType.Count; ++i)
            {
                mComponentTypeToComponents[i].Clear();
            }
        }

        #region Array container variables
        /// <summary>
        /// Embedds at runtime the creator and the destroyer functions
        /// for each component type.
        /// </summary>
        internal ComponentTypeInfo[] ComponentTypeInfos
        {
            get { return mComponentTypeInfo; }
            // A replacement array must still have ComponentType.Count entries, because it is
            // indexed by component type.
            set { mComponentTypeInfo = value; }
        }
        /// <summary>
        /// Entries keep their default value, with both delegates null, until a component type
        /// registers its creator and cleaner.
        /// </summary>
        ComponentTypeInfo[] mComponentTypeInfo = 
            new ComponentTypeInfo[(int)ComponentType.Count];

        /// <summary>
        /// Contains all components classified as determined
        /// by the interfaces. This helps on the search for
        /// components when a interface is queried by a single key.
        /// </summary>
        internal ComponentType[,] InterfaceIDToComponentTypes
        {
            get { return mInterfaceIDToComponentTypes; }
        }
        /// <summary>
        /// Rows are indexed by InterfaceID. Each row holds up to four implementing component types,
        /// and unused columns hold Invalid.
        /// </summary>
        ComponentType[,] mInterfaceIDToComponentTypes = new ComponentType[
            (int)InterfaceID.Count, MAX_COMPONENT_TYPES_PER_INTERFACE_ID];

        /// <summary>
        /// Holds the components of each game object. This is the
        /// container that establishes the relation between each
        /// type of component with a game object.
        /// </summary>
        internal Dictionary<int, IComponent>[]
            ComponentTypeToComponents
        {
            get { return mComponentTypeToComponents; }
        }
        /// <summary>
        /// Indexed by (int)ComponentType. Each dictionary is keyed by an int.
        /// </summary>
        Dictionary<int, IComponent>[] mComponentTypeToComponents =
            new Dictionary<int, IComponent>[(int)ComponentType.Count];

        /// <summary>
        /// A matrix that defines which game objects are interested
        /// in getting notified when a message was sent with the 
        /// <see cref="MessageType"/>. 
        /// </summary>
        internal bool[,] SubscribedComponentTypes
        {
            get { return mSubscribedComponentTypes; }
            set { mSubscribedComponentTypes = value; }
        }
        /// <summary>
        /// Indexed as [message type, component type]. All entries are false until a component type
        /// subscribes.
        /// </summary>
        bool[,] mSubscribedComponentTypes = new bool[
            (int)MessageType.Count, (int)ComponentType.Count];

        #endregion
    }
}
