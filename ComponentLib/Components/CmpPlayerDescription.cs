/*
 * Holds plain health and attack numbers for an object and exposes them as read-write properties.
 * RegisterComponentTypeInfo registers the creator and the Description interface but subscribes to
 * no messages. As a result, the manager's PostMessage and BroadcastMessage, which check
 * subscriptions, never deliver to this component.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Schema;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public sealed class CmpPlayerDescription : ICmpDescription
    {
        // Class description variables
        static ComponentType mType = ComponentType.PlayerDescription;
        public override ComponentType Type
        {
            get
            {
                return mType;
            }
        }

        // Public Methods and Properties
        public int MaxHealth
        {
            get
            {
                return mMaxHealth;
            }
            set
            {
                mMaxHealth = value;
            }
        }
        public int CurHealth
        {
            get
            {
                return mCurHealth;
            }
            // The value is stored as given. Nothing here limits it to MaxHealth or keeps it above
            // zero, so any range rule must be applied by the caller.
            set
            {
                mCurHealth = value;
                // Game logic will use Desc for check on Health and decide whether
                // something needs to happen
            }
        }
        public int AttackPower
        {
            get
            {
                return mAttackPower;
            }
            set
            {
                mAttackPower = value;
            }
        }
        // private variables
        int mMaxHealth;
        int mCurHealth;
        int mAttackPower;

        // IComponent-specific logic
        public new static IComponent Create(int object_name_hash)
        {
            // Creator handed to the manager. The new instance starts with all three values at
            // zero.
            return new CmpPlayerDescription(object_name_hash);
        }
        private CmpPlayerDescription(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        private CmpPlayerDescription()
        {
        }
        public new static void Clean(IComponent component)
        {
        }
        public override void Init(XmlReader node)
        {
            // The reader, this instance and its type go to the shared ReadProperties helper.
            ReadProperties(this, typeof(CmpPlayerDescription), node);
        } 
        public new static void RegisterComponentTypeInfo()
        {
            RegisterInterface(CmpPlayerDescription.mType);
            GameObjectManager ObjMgr = GameObjectManager.Instance;

            ObjMgr.RegisterComponentTypeInfo(CmpPlayerDescription.mType, new ComponentCreator(Create), new ComponentCleaner(Clean));
        }
        public override MessageResult HandleMessage(MessageType msg, Object msg_param)
        {
            switch (msg)
            {
                // Update is answered with OK but changes nothing. Since the type has no
                // subscription, it is reached only by a direct HandleMessage call.
                case MessageType.Update:
                    {
                        break;
                    }
                default:
                    {
                        return MessageResult.Ignored;
                    }
            }
            return MessageResult.OK;
        }
    }
}
