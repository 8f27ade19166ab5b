/*
 * Moves an object's entity toward another entity at a capped speed, as an AI component driven by
 * manager messages. On Update it picks a target, recomputes Priority from the distance and stores
 * one frame's step in MoveVector. On a Commit naming its own component type it adds that step to
 * its entity's position. AllObjectsCreated hashes TargetName when one is set.
 */
using System;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public sealed class CmpAIChase : ICmpAI
    {
        static ComponentType mType = ComponentType.AIChase;

        const int MAX_TARGETS = 1;

        public Vector3 MoveVector { get; set; }

        public override ComponentType Type
        {
            get { return mType; }
        }

        public float SpeedLimit { get; set; }

        public static void RegisterComponentTypeInfo()
        {
            ICmpAI.RegisterInterface(mType);

            GameObjectManager comp_mgr =
                GameObjectManager.Instance;

            comp_mgr.RegisterComponentTypeInfo(mType,
                new ComponentCreator(Create),
                new ComponentCleaner(Clean));

            comp_mgr.SubscribeToMessage(mType, MessageType.Update);
            comp_mgr.SubscribeToMessage(mType, MessageType.Commit);
            comp_mgr.SubscribeToMessage(mType, MessageType.AllObjectsCreated);
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpAIChase(object_name_hash);
        }

        public static void Clean(IComponent component) { }

        CmpAIChase(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        private CmpAIChase() {}

        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpAIChase), node);
        }

        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    Update(msg_param);
                    break;

                case MessageType.Commit:
                    Commit(msg_param);
                    break;

                case MessageType.AllObjectsCreated:
                    
                    {
                        // TargetName comes from the XML, and its hash is taken only on
                        // AllObjectsCreated. Update later overwrites mTargetObjectHash with the
                        // entity it actually chases.
                        if (TargetName != null && TargetName != "")
                        {
                            CalcHash();
                        }
                        break;
                    }

                default:
                    return MessageResult.Ignored;
            }
            return MessageResult.OK;
        }

        public void Update(object msg_param)
        {
            System.Collections.IDictionaryEnumerator targets =
                GameObjectManager.Instance.
                GetComponents(ComponentType.Entity);

            // Takes the first entity the manager enumerates, or the next one if the first is this
            // object. At least one entity must exist, and when this object is the only one it
            // targets itself, which gives a zero move.
            targets.MoveNext();
            ICmpEntity target = (ICmpEntity)targets.Value;
            if (target.ObjectNameHash == ObjectNameHash)
            {
                if (targets.MoveNext())
                    target = (ICmpEntity)targets.Value;
            }

            mTargetObjectHash = target.ObjectNameHash;

            ICmpEntity entity = Entity;
            Vector3 Direction = Vector3.Subtract(target.Position, entity.Position);
            float Distance = Direction.Length();
            
            // Multiplies the priority's integer value by the distance truncated to an int, capped
            // at Priority.Lowest: value 2 at distance 3.7 becomes min(6, Lowest).
            this.Priority = (Priority)Math.Min((int)this.Priority * (int)Distance, (int)Priority.Lowest);

            GameTime gametime = (GameTime)msg_param;

            // Only the Milliseconds part of the elapsed time is used, converted to seconds, so 16
            // ms gives 0.016.
            float elapsedgametime = gametime.ElapsedGameTime.Milliseconds / 1000.0f;

            // Normalising a zero vector would divide by zero, so that step is skipped and the move
            // stays zero.
            if (Distance > 0)
                Direction.Normalize();
            // The step is capped at the remaining distance so it cannot overshoot: SpeedLimit 5
            // over 0.016 s allows 0.08, but with 0.05 left the step is 0.05.
            MoveVector = Direction * Math.Min(SpeedLimit * elapsedgametime, Distance);
        }

        public override void Commit(object msg_param)
        {
            ComponentType type = (ComponentType)msg_param;

            // msg_param carries a component type, and only a match with this component's type
            // applies the stored move.
            if (type == Type)
            {
                ICmpEntity entity = Entity;
                entity.Position = Vector3.Add(entity.Position, MoveVector);
            }
        }
    }
}
