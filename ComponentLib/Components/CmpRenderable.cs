/*
 * Draws an object's model through the Renderer. The model named by ModelName is loaded from the
 * AssetManager, and each Draw message queues it with the entity's transform. The Renderer then
 * calls back into Render, which sets lighting and draws each mesh. RegisterComponentTypeInfo
 * subscribes the type to Draw and ObjectCreated. LoadModel must run before BoundingSphere or
 * Render are used, since both read the model.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Xna.Framework.Graphics;
using ComponentLib.ComponentSystem;
using RenderLib;
using AssetLib;

namespace ComponentLib.Components
{
    public sealed class CmpRenderable : ICmpRenderable
    {
        // Class description variables
        static ComponentType mType = ComponentType.Renderable;
        public override ComponentType Type
        {
            get
            {
                return mType;
            }
        }

        // Public Methods and Properties
        public override bool Visible
        {
            get
            {
                return mVisible;
            }
            set
            {
                mVisible = value;
            }
        }
        /// <summary>
        /// Null and empty strings are both stored as null, so the rest of the class only needs a
        /// null check, as in the ObjectCreated handler.
        /// </summary>
        public override string ModelName
        {
            get
            {
                return mModelName;
            }
            set
            {
                // Set to null or have a string?
                if ((value != null) && (value != ""))
                {
                    mModelName = value;
                    return;
                }
                mModelName = null;
            }
        }
        // Returns the default DrawGroup for this model
        public override DrawGroup DrawGroup
        {
            get;
            set;
        }
        public override BoundingSphere BoundingSphere
        {
            get
            {
                // Only the first mesh's sphere is returned, unscaled. CmpCollidableBounce
                // multiplies it by the entity's X scale itself.
                return model.Meshes[0].BoundingSphere;
            }
        }

        // Private Variables
        bool mVisible;
        string mModelName;
        int layer = 2;
        Model model;
        LightingInfo LightingInfo = new LightingInfo();
        RenderCallBack RenderCallBackCache;

        // IComponent methods and fields
        public new static IComponent Create(int object_name_hash)
        {
            return new CmpRenderable(object_name_hash);
        }
        /// <summary>
        /// Starts visible and creates the Render delegate once, so DrawModel gets the same callback
        /// each frame rather than a new delegate per Draw.
        /// </summary>
        private CmpRenderable(int object_name_hash)
        {
            mVisible = true;
            mObjectNameHash = object_name_hash;
            // Set up a persistent delegate
            RenderCallBackCache = new RenderCallBack(Render);
        }
        private CmpRenderable()
        {
        }
        public new static void Clean(IComponent component)
        {
        }
        public void LoadModel()
        {
            // Try to load the model
            model = AssetManager.Instance.LoadModel(mModelName);

            // We must also register effect parameters on the Renderer singleton
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];

                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    ModelMeshPart part = mesh.MeshParts[j];

                    Effect effect = part.Effect;
                    // Every part's effect is registered with the Renderer and switched to its
                    // "Draw" technique, so Render can later update its parameters.
                    Renderer.Instance.RegisterEffectParameters(effect);

                    // This would have to be done here until we get a language for describing materials
                    effect.CurrentTechnique = effect.Techniques["Draw"];
                }
            }
        }
        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpRenderable), node);
            if ((mModelName == null) || (mModelName == ""))
            {
                // Without a model name Init stops here and model stays null, which makes
                // SubmitDrawNode skip drawing.
                return;
            }
            LoadModel();
        }
        public new static void RegisterComponentTypeInfo()
        {
            RegisterInterface(CmpRenderable.mType);
            GameObjectManager ObjMgr = GameObjectManager.Instance;

            ObjMgr.RegisterComponentTypeInfo(CmpRenderable.mType, new ComponentCreator(Create), new ComponentCleaner(Clean));
            ObjMgr.SubscribeToMessage(CmpRenderable.mType, MessageType.Draw);
            ObjMgr.SubscribeToMessage(CmpRenderable.mType, MessageType.ObjectCreated);
        }
        public override MessageResult HandleMessage(MessageType msg, Object msg_param)
        {
            switch (msg)
            {
                case (MessageType.ObjectCreated):
                    {
                        // Loads the model on ObjectCreated whenever a name is set. For objects
                        // read by LoadObjectsFromFile this message follows Init, which has already
                        // called LoadModel when a name was present.
                        if (mModelName != null)
                            LoadModel();
                        break;
                    }
                case MessageType.Draw:
                    {
                        SubmitDrawNode();
                        break;
                    }
                default:
                    {
                        return MessageResult.Ignored;
                    }
            }
            return MessageResult.OK;
        }
        void SubmitDrawNode()
        {
            if ((mVisible == false) || (model == null))
            {
                return;
            }
            ICmpEntity e = Entity;
            // The transform is rebuilt before it is copied, so the queued draw uses the current
            // position. Render reads the same Transform again when the callback runs.
            e.BuildTransformMatrix();
            Matrix model_transform = e.Transform;
            Renderer.Instance.DrawModel(mObjectNameHash, model, DrawGroup, layer, RenderCallBackCache, ref model_transform);
        }
        void Render(RenderNode renderNode)
        {
            ICmpEntity e = Entity;
            Matrix model_transform = e.Transform;
            // The position is copied to a local so it can be passed by ref to the light search.
            // That search fills the cached LightingInfo, which every part's effect then receives.
            Vector3 position = e.Position;

            // Find
            Renderer.Instance.FindOneDirectionalAndThreePointLights(LightingInfo, ref position);

            // Draw the model in segments
            for (int meshIndex = 0; meshIndex < model.Meshes.Count; meshIndex++)
            {
                ModelMesh mesh = model.Meshes[meshIndex];
                
                for (int partIndex = 0; partIndex < mesh.MeshParts.Count; partIndex++)
                {
                    ModelMeshPart part = mesh.MeshParts[partIndex];
                    Renderer.Instance.UpdateEffectParameters(part.Effect, ref model_transform, LightingInfo);
                }

                // All parts of a mesh get their parameters before the mesh is drawn, because Draw
                // renders every part in one call.
                mesh.Draw();
            }
        }
    }
}
