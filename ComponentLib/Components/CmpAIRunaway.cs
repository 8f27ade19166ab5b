/*
 * Moves its entity by a stored MoveVector when it gets the Commit message for its own component
 * type, and resolves its target name once AllObjectsCreated arrives. RegisterComponentTypeInfo
 * gives the manager a creator delegate and subscribes the type to Update, Commit and
 * AllObjectsCreated, so the manager's PostMessage and BroadcastMessage route only those three
 * messages here. Update is accepted but does nothing, so MoveVector keeps whatever value it was
 * given.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public sealed class CmpAIRunaway:ICmpAI
    {
        static ComponentType mType = ComponentType.AIRunaway;

        const int MAX_TARGETS = 1;
        public override ComponentType Type
        {
            get
            {
                return mType;
            }
        }

        // Public Methods and Properties
        public float SpeedLimit { get; set; }
        public Vector3 MoveVector{ get; set; }

        // IComponent-specific logic
        public new static IComponent Create(int object_name_hash)
        {
            // Factory handed to the manager as the ComponentCreator. The manager calls it with the
            // object's name hash when it builds this component from XML or through
            // CreateComponent.
            return new CmpAIRunaway(object_name_hash);
        }
        private CmpAIRunaway(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }
        private CmpAIRunaway()
        {
        }
        public new static void Clean(IComponent component)
        {
        }
        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpAIRunaway), node);
        }
        public new static void RegisterComponentTypeInfo()
        {
            // Register as an implementor of IAI. Technically Movable as well, but
            // there can only be one IAI and there can be many Movables
            RegisterInterface(CmpAIRunaway.mType);
            // Basic singleton registration
            GameObjectManager ObjMgr = GameObjectManager.Instance;

            ObjMgr.RegisterComponentTypeInfo(CmpAIRunaway.mType, new ComponentCreator(Create), new ComponentCleaner(Clean));
            ObjMgr.SubscribeToMessage(CmpAIRunaway.mType, MessageType.Update);
            ObjMgr.SubscribeToMessage(CmpAIRunaway.mType, MessageType.Commit);
            ObjMgr.SubscribeToMessage(CmpAIRunaway.mType, MessageType.AllObjectsCreated);
        }
        public override MessageResult HandleMessage(MessageType msg, Object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    {
                        Update(msg_param);
                        break;
                    }
                case MessageType.Commit:
                    {
                        Commit(msg_param);
                        break;
                    }
                case(MessageType.AllObjectsCreated):
                    {
                        // CalcHash is skipped when no target name was set, whether it is null or
                        // empty.
                        if ((TargetName != null) && (TargetName != ""))
                        {
                            CalcHash();
                        }
                        break;
                    }
                default:
                    {
                        return MessageResult.Ignored;
                    }
            }
            return MessageResult.OK;
        }

        public void Update(object msg_param)
        {
        }
        public override void Commit(object msg_param)
        {
            // msg_param must hold a boxed ComponentType, and anything else throws on this cast.
            // Only a Commit whose parameter names AIRunaway moves the entity. For example,
            // position (1,0,0) plus MoveVector (0,0,2) becomes (1,0,2).
            ComponentType cmp_type = (ComponentType)msg_param;
            if (cmp_type == this.Type)
            {
                ICmpEntity tent = Entity;
                tent.Position = Vector3.Add(tent.Position, MoveVector);
            }
        }
    }
}
