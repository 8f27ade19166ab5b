/*
 * Keeps the object named player from overlapping this object by treating both as spheres and
 * pushing the player out to touching distance on each Update. ICmpCollidable only registers the
 * Collidable interface for its derived types. Each radius comes from the object's renderable
 * bounding sphere, scaled by its entity's X scale.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public abstract class ICmpCollidable : IComponent
    {
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;
            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.Collidable, comp_type);
        }
    }

    public sealed class CmpCollidablePushback : ICmpCollidable
    {
        static ComponentType mType = ComponentType.CollidablePushBack;

        public override ComponentType Type
        {
            get { return mType; }
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpCollidablePushback(object_name_hash);
        }

        private CmpCollidablePushback(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        public static void Clean(IComponent component) { }

        public override void Init(XmlReader node)
        {
            // Reads past every child node up to the end element and sets nothing, because this
            // component has no properties.
            do
            {
            }
            while (node.Read() && node.NodeType != XmlNodeType.EndElement);
        }

        public static void RegisterComponentTypeInfo()
        {
            ICmpCollidable.RegisterInterface(mType);

            GameObjectManager comp_mgr =
                GameObjectManager.Instance;

            comp_mgr.RegisterComponentTypeInfo(mType,
                new ComponentCreator(Create),
                new ComponentCleaner(Clean));

            comp_mgr.SubscribeToMessage(mType, MessageType.Update);
        }

        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    {
                        // Finds the player by the string hash of "player", the same hashing
                        // CalcHash in ICmpAI applies to a name. If no such entity exists, the
                        // message is Ignored.
                        int player_name_hash = "player".GetHashCode();

                        ICmpEntity player_entity = (ICmpEntity)GameObjectManager.Instance.
                            QueryInterface(player_name_hash, InterfaceID.Entity);

                        if (player_entity == null)
                        {
                            return MessageResult.Ignored;
                        }

                        ICmpRenderable player_bi = (ICmpRenderable)GameObjectManager.Instance.
                            QueryInterface(player_name_hash, InterfaceID.Renderable);

                        // Only Scale.X scales the radius, so a non-uniform scale is treated as
                        // uniform in X.
                        float player_bi_radius = player_bi.BoundingSphere.Radius * player_entity.Scale.X;

                        ICmpEntity entity = Entity;
                        ICmpRenderable bi = (ICmpRenderable)GameObjectManager.Instance.
                            QueryInterface(mObjectNameHash, InterfaceID.Renderable);
                        float bi_radius = bi.BoundingSphere.Radius * entity.Scale.X;

                        float radius = bi_radius + player_bi_radius;
                        // Compares squared values to avoid a square root: radii 1 and 0.5 give a
                        // limit of 2.25.
                        radius *= radius;

                        Vector3 dist = Vector3.Subtract(player_entity.Position, entity.Position);
                        float lensquared = dist.LengthSquared();

                        // Touching counts as overlap. With the player at (1,0,0) and this object
                        // at the origin, 1 <= 2.25, so the player is moved along that direction to
                        // (1.5,0,0), where the spheres just touch.
                        if (lensquared <= radius)
                        {
                            dist.Normalize();
                            Vector3 move = dist * (bi_radius + player_bi_radius);
                            player_entity.Position = Vector3.Add(entity.Position, move);
                        }
                    }
                    break;

                default:
                    return MessageResult.Ignored;
            }

            return MessageResult.OK;
        }
    };
}
