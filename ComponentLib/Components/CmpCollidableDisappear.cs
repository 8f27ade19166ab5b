/*
 * Hides this object once the game object whose name hash matches "player" overlaps it. On each
 * Update message it looks up the player's entity and renderable components and this object's own.
 * It scales each bounding-sphere radius by the entity's X scale and compares the squared distance
 * between centers with the squared sum of the radii. When they overlap, this object's renderable
 * is set invisible. RegisterComponentTypeInfo supplies the factory, the interface entry and the
 * Update subscription to the manager.
 */
using System;
using Microsoft.Xna.Framework; // needed for Vector3
using System.Xml; // needed to read XmlReader

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    /// <summary>
    /// <see cref="ICmpCollidable"/>
    /// </summary>
    public sealed class CmpCollidableDisappear : ICmpCollidable
    {
        /// <summary>
        /// Static, so Type and RegisterComponentTypeInfo report the same component type for every
        /// instance.
        /// </summary>
        private static ComponentType mType = ComponentType.CollidableDisappear;
        public override ComponentType Type
        {
            get { return mType; }
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpCollidableDisappear(object_name_hash);
        }
        private CmpCollidableDisappear(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }
        public static void Clean(IComponent component)
        {
        }

        /// <summary>
        /// The component has no XML properties, so the loop only advances the reader until it
        /// reaches the closing element or the input ends.
        /// </summary>
        public override void Init(XmlReader node)
        {
            while (node.Read() && node.NodeType != XmlNodeType.EndElement)
            {
                /* Placeholder loop,
                 * There are no variables in XML referring to the
                 * CollidableDisappear component
                */
            }
        }
        public static void RegisterComponentTypeInfo()
        {
            // SubscribeToMessage marks this type for Update, the only message HandleMessage acts
            // on.
            ICmpCollidable.RegisterInterface(mType);
            GameObjectManager go = GameObjectManager.Instance;
            go.RegisterComponentTypeInfo(mType, Create, Clean);
            go.SubscribeToMessage(mType, MessageType.Update);
        }
        /// <summary>
        /// <see cref="Components.CmpCollidablePushback.HandleMessage"/>
        /// </summary>
        public override MessageResult HandleMessage(MessageType msg,
                                                    object msg_param)
        {
            switch (msg)
            {
                case MessageType.Update:
                    int player_name_hash = "player".GetHashCode();

                    ICmpEntity target = (ICmpEntity)GameObjectManager.Instance.
                        QueryInterface(player_name_hash, InterfaceID.Entity);
                    // With no player object, nothing is compared and Ignored is returned.
                    if (target == null) { return MessageResult.Ignored; }

                    ICmpRenderable target_renderable =
                        (ICmpRenderable)GameObjectManager.Instance.
                            QueryInterface(player_name_hash,
                                            InterfaceID.Renderable);//try to reference player's bounding radius

                    // Only the X component of the scale is applied, so a radius of 2 with scale
                    // (3,1,1) becomes 6.
                    float target_radius =// use the target_renderable to get "player's" radius
                        target_renderable.BoundingSphere.Radius * target.Scale.X;

                    ICmpEntity thisPickup = Entity;

                    ICmpRenderable thisPickup_renderable = // Referencing "this" item's radius
                    (ICmpRenderable)GameObjectManager.Instance.QueryInterface(mObjectNameHash, InterfaceID.Renderable);

                    float thisPickup_radius = thisPickup_renderable.BoundingSphere.Radius * thisPickup.Scale.X;

                    // Comparing squared values avoids a square root. With radii 1 and 2 the limit
                    // is 9, and a center offset of (2,2,0) has squared length 8, so the object is
                    // hidden.
                    float distance = thisPickup_radius + target_radius;
                    distance *= distance;
                    Vector3 a = Vector3.Subtract(target.Position,
                                                 thisPickup.Position);
                    float targetdistance = a.LengthSquared();
                    /*
                    Implementing collision handling from CmpCollidablePushBack, "Target"
                    will be pulled from the positional coordinates of "player,"
                    "this" will be pulled from the positional coordinates of
                    disappearingObject.
                    */
                    if (targetdistance <= distance)
                    {
                        // Only visibility changes, and the test keeps running on later updates.
                        thisPickup_renderable.Visible = false;
                    }
                    break;
                default:
                    return MessageResult.Ignored;
            }
            // OK is returned for every Update when the player exists, whether or not the two
            // objects overlapped.
            return MessageResult.OK;
        }
    }
}
