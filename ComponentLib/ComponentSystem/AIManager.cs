using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ComponentLib.Components;
using SystemLib;

namespace ComponentLib.ComponentSystem
{
    /// <summary>
    /// Per-object record of the winning AI component. It is a struct, so a better candidate
    /// replaces the whole dictionary entry rather than changing fields in place.
    /// </summary>
    internal struct PriorityInfo
    {
        internal ComponentType CmpType;
            // the type of the highest priority AI component of an object
        internal int CmpPriority;
            // the priority of that AI component

        internal PriorityInfo( ComponentType cmp_type, int cmp_priority )
        {
            CmpType = cmp_type;
            CmpPriority = cmp_priority;
        }
    }

    /// <summary>
    /// A singleton object which enforces that on an object, there
    /// is ever only ever one active AI component, based on the
    /// priority of the component (higher priority => preferred).
    /// </summary>
    public sealed class AIManager : GameComponent
    {
        // This Singleton is different to most because it is implemented
        // as a game component, which needs instantiating later.
        static AIManager instance;
        // Singleton factory method
        public static AIManager Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Must run before Instance is read, which returns null until then and again after Clean.
        /// The constructor adds the manager to game.Components, so Update is called without further
        /// wiring.
        /// </summary>
        public static void Create( Game game )
        {
            instance = new AIManager( game );
        }
        public static void Clean()
        {
            instance = null;
        }



        Dictionary<int, PriorityInfo> mObjectAICmpPriorities
            = new Dictionary<int, PriorityInfo>();
        internal Dictionary<int, PriorityInfo> ObjectAICmpPriorities
        {   
            // do not set - const
            get { return mObjectAICmpPriorities; }
        }

        private AIManager( Game game )
            : base( game )
        {
            // Sets where this component sits in the game's update order relative to other
            // components sharing the ComponentUpdateOrder values.
            UpdateOrder = ComponentUpdateOrder.AI;
            game.Components.Add( this );
        }

        public void Reset()
        {
            mObjectAICmpPriorities.Clear();
        }

        /// <summary>
        /// Rebuilt from scratch every frame, so removed objects and components never keep a stale
        /// winner.
        /// </summary>
        public override void Update( GameTime gameTime )
        {
            // store a dictionary of priorities for each game object
            mObjectAICmpPriorities.Clear();



            // get the GOM for messaging
            GameObjectManager gom = GameObjectManager.Instance;


            // Iterate the each AI component in turn, updating the priority
            // dictionary as appropriate: i.e. each game object should have
            // the AI component of highest priority in the dictionary.
            List<System.Collections.IDictionaryEnumerator> AIcomponents = gom.GetComponents( InterfaceID.AI );

            for(int i = 0; i < AIcomponents.Count; ++i )
            {
                // The enumerators are the shared, cached ones from GameObjectManager, which resets
                // them before returning them. Each is consumed to the end here.
                while( AIcomponents[i].MoveNext() )
                {
                    ICmpAI comp = ( (ICmpAI)AIcomponents[i].Value );
                    if ( null != comp )
                    {
                        int cmp_priority = (int)comp.Priority;
                        int cmp_namehash = comp.ObjectNameHash;

                        if ( false == mObjectAICmpPriorities.ContainsKey( cmp_namehash ) )   // new object, add it
                            mObjectAICmpPriorities.Add( cmp_namehash, 
                                new PriorityInfo( comp.Type, cmp_priority ) );
                        else        // found an object, see if ours is higher
                        {
                            // Strictly greater, so on a tie the first component enumerated wins.
                            // That order follows interface registration order, then dictionary
                            // order.
                            if ( cmp_priority >
                                mObjectAICmpPriorities[ comp.ObjectNameHash ].CmpPriority )
                                mObjectAICmpPriorities[ comp.ObjectNameHash ] =
                                    new PriorityInfo( comp.Type, cmp_priority );
                        }
                    }
                }
            }


            // Enforce that one only AI component per game object has the active flag;
            // just send messages to all components telling them whether they
            // are the highest priority that exists for that object
            IDictionaryEnumerator obj_prio_enum = mObjectAICmpPriorities.GetEnumerator();
            // Exactly one Commit per object, carrying the winning ComponentType. Every subscribed
            // component of the object receives it, and the AI components compare it with their own
            // Type, so only the winner applies its MoveVector.
            while ( obj_prio_enum.MoveNext() )
            {
                int       obj_namehash   = (int)obj_prio_enum.Key;
                PriorityInfo prio_info   = (PriorityInfo)obj_prio_enum.Value;


                // tell each component of this object that they
                // are the most important AI, and let them decide
                // what to send to the AIMovemnet etc.
                gom.PostMessage( obj_namehash,
                                 MessageType.Commit,
                                 prio_info.CmpType  // value passed is component type
                               );


                // another, and perhaps more efficient way of enforcing an AI object
                // would be pick the highest priority one, then set up a collection of
                // all AI cmps.  Then send 'set active' off to the one with highest
                // priority, and 'set inactive' to the rest.
                //
                // Either way works.
            }
        }
    }
}
