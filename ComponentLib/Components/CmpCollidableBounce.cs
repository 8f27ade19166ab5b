/*
 * Keeps an object from overlapping the object named "player" by pushing it out to touching
 * distance on each Update. Both sizes come from the first mesh's bounding sphere, read through the
 * Renderable interface and scaled by each entity's X scale. The overlap test compares squared
 * distances. RegisterComponentTypeInfo registers the creator and subscribes the type to Update
 * only.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using ComponentLib.ComponentSystem;
using RenderLib;

namespace ComponentLib.Components
{
    public sealed class CmpCollidableBounce : ICmpCollidable
    {
        // Class description variables
        static ComponentType mType = ComponentType.CollidableBounce;
        public override ComponentType Type
        {
            get
            {
                return mType;
            }
        }
        // IComponent-specific logic
        public new static IComponent Create(int object_name_hash)
        {
            return new CmpCollidableBounce(object_name_hash);
        }
        private CmpCollidableBounce(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }
        public new static void Clean(IComponent component)
        {
        }
        /// <summary>
        /// Reads past this component's XML up to the first end tag, so the manager's loop in
        /// CreateObject resumes after it. No properties are taken from the node.
        /// </summary>
        public override void Init(XmlReader node)
        {
            // Read off the remainder of the node!!!
            while (node.Read())
            {
                if (node.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }
        public new static void RegisterComponentTypeInfo()
        {
            // Register me as a collidable interface
            RegisterInterface(CmpCollidableBounce.mType);
            // Register my component type info
            GameObjectManager l_gom = GameObjectManager.Instance;

            l_gom.RegisterComponentTypeInfo(CmpCollidableBounce.mType, new ComponentCreator(Create), new ComponentCleaner(Clean));
            l_gom.SubscribeToMessage(CmpCollidableBounce.mType, MessageType.Update);
        }
        public override MessageResult HandleMessage(MessageType msg, Object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    {
                        // Get the player num so you can get its position
                        // Note that this works only because this component bounces!
                        // If it pushback/disappeared then it would get the player entity
                        // from the collision report
                        int playerHash = ("player").GetHashCode();
                        // The name hash is the string's GetHashCode, the same way the manager
                        // hashes names in RenameObject and DeleteComponent. Without a player
                        // entity the update is ignored.
                        ICmpEntity playerEntity = (ICmpEntity)GameObjectManager.Instance.QueryInterface(playerHash, InterfaceID.Entity);

                        if (playerEntity == null)
                            return MessageResult.Ignored;

                        ICmpRenderable playerRenderable = (ICmpRenderable)ComponentLib.ComponentSystem.GameObjectManager.Instance.QueryInterface(playerHash, InterfaceID.Renderable);
                        float pRadius = playerRenderable.BoundingSphere.Radius * playerEntity.Scale.X;

                        // Radii of both objects...
                        ICmpEntity entity1 = Entity;

                        ICmpRenderable myRenderable = (ICmpRenderable)GameObjectManager.Instance.QueryInterface(mObjectNameHash, InterfaceID.Renderable);
                        float radius1 = myRenderable.BoundingSphere.Radius * entity1.Scale.X;

                        float sum = radius1 + pRadius;
                        // Squaring the radius sum lets the check use LengthSquared and skip a
                        // square root.
                        sum *= sum;
                        Vector3 direction = (entity1.Position - playerEntity.Position);
                        float length = direction.LengthSquared();
                        // Example: own radius 1 at scale 2 gives 2, and player radius 1 at scale 1
                        // gives 1, so the sum 3 squared is 9. Positions 2 apart give 4, which is
                        // within 9, so the object is moved.
                        if (length <= sum)
                        {
                            direction.Normalize();
                            Vector3 disp = direction * (radius1 + pRadius);
                            // The object is placed along the original direction at exactly radius1
                            // + pRadius from the player. For example, a player at the origin and
                            // direction (2,0,0) put it at (3,0,0). The player itself is not moved.
                            entity1.Position = playerEntity.Position + disp;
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

    }
}
