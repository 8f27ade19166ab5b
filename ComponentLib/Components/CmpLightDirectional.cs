/*
 * Submits a directional light to the Renderer on each Draw message, taking the light direction
 * from the entity's position. RegisterComponentTypeInfo registers the creator and subscribes the
 * type to Draw only, so every other message returns Ignored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using ComponentLib.ComponentSystem;
using RenderLib;

namespace ComponentLib.Components
{
    public sealed class CmpLightDirectional : ICmpLight
    {
        // Public Methods and Properties
        // Private Variables
        static ComponentType type = ComponentType.LightDirectional;
        public override ComponentType Type
        {
            get
            {
                return type;
            }
        }
        // Parameter to indicate max distance (and perhaps min as well)
        Vector4 param;

        // IComponent-specific logic
        public new static IComponent Create(int object_name_hash)
        {
            return new CmpLightDirectional(object_name_hash);
        }
        private CmpLightDirectional(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }
        private CmpLightDirectional()
        {
        }
        public new static void Clean(IComponent component)
        {
        }
        /// <summary>
        /// The reader, this instance and its type go to the shared ReadProperties helper.
        /// </summary>
        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpLightDirectional), node);
        }
        public new static void RegisterComponentTypeInfo()
        {
            RegisterInterface(CmpLightDirectional.type);
            GameObjectManager ObjMgr = GameObjectManager.Instance;

            ObjMgr.RegisterComponentTypeInfo(CmpLightDirectional.type, new ComponentCreator(Create), new ComponentCleaner(Clean));
            ObjMgr.SubscribeToMessage(CmpLightDirectional.type, MessageType.Draw);
        }
        public override MessageResult HandleMessage(MessageType msg, Object msg_param)
        {
            MessageResult ret = MessageResult.Ignored;

            switch (msg)
            {
                case MessageType.Draw:
                    {
                        SubmitLightNode();
                        ret = MessageResult.OK;
                        break;
                    }
            }
            return ret;
        }
        void SubmitLightNode()
        {
            // The cast to the concrete CmpEntity is needed because a ref argument requires a
            // field, here position, rather than an interface property.
            CmpEntity e = (CmpEntity)Entity;

            // Note that we are creating a normal Vector3 from a Position. This 
            // is because all lights' initial position is at 0,0 so this method is valid.
            Vector3 lDir;
            // The position is normalized to a unit direction, so (0,10,0) becomes (0,1,0). The
            // sphere then carries that direction as its center, with zero radius.
            Vector3.Normalize(ref e.position, out lDir);
            BoundingSphere l_bs = new BoundingSphere(lDir, 0.0f);

            // Sent as a Directional light, so the renderer gets the direction inside the sphere's
            // center rather than as a separate vector.
            RenderLib.Renderer.Instance.SubmitLightNode(LightType.Directional, ref l_bs, ref colour, ref param);
        }
    }
}
