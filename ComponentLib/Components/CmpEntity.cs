/*
 * Defines the abstract entity interface of position, rotation, scale and world transform, and the
 * concrete component that stores these values and builds the transform on request. The entity
 * handles no messages and subscribes to none; other components read and write it through their
 * Entity property. Transform changes only when BuildTransformMatrix runs, which
 * CmpRenderableAvatar.SubmitDrawNode calls before reading it.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using ComponentLib.ComponentSystem;

namespace ComponentLib.Components
{
    public abstract class ICmpEntity : IComponent
    {
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;

            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.Entity, comp_type);
        }

        public abstract Vector3 Position { get; set; }
        public abstract Vector3 Rotation { get; set; }
        public abstract Vector3 Scale { get; set; }
        public abstract Matrix Transform { get; set; }

        public abstract void BuildTransformMatrix();
    };

    public sealed class CmpEntity : ICmpEntity
    {
        static ComponentType mType;

        public override ComponentType Type
        {
            get { return mType; }
        }

        /// <summary>
        /// Internal so that CmpLightPoint can read it without going through the property.
        /// </summary>
        internal Vector3 position;
        public override Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        Vector3 mRotation;
        public override Vector3 Rotation
        {
            get { return mRotation; }
            set { mRotation = value; }
        }

        /// <summary>
        /// Starts at 1 on every axis, so an entity whose XML gives no Scale keeps its model size.
        /// </summary>
        Vector3 mScale = new Vector3(1.0f, 1.0f, 1.0f);
        public override Vector3 Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        Matrix mTransform;
        public override Matrix Transform
        {
            get { return mTransform; }
            set { mTransform = value; }
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpEntity(object_name_hash);
        }

        private CmpEntity(int object_name_hash)
        {
            mObjectNameHash = object_name_hash;
        }

        private CmpEntity() { }

        public static void Clean(IComponent component) { }

        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpEntity), node);
        }

        public static void RegisterComponentTypeInfo()
        {
            RegisterInterface(mType);

            GameObjectManager comp_mgr =
                GameObjectManager.Instance;

            comp_mgr.RegisterComponentTypeInfo(mType,
                new ComponentCreator(Create),
                new ComponentCleaner(Clean));
        }

        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            return MessageResult.Ignored;
        }

        /// <summary>
        /// Rotation values are in degrees and are converted here. With XNA's row-vector matrices
        /// the product applies scale first, then rotation about X, Y and Z in that order.
        /// Translation is written last, replacing the bottom row with the position. For example,
        /// scale 2 with rotation (0,90,0) doubles the size, turns 90 degrees about Y, then moves
        /// the result to position.
        /// </summary>
        public override void BuildTransformMatrix()
        {
            Matrix xrot, yrot, zrot;
            Vector3 axis = Vector3.UnitX;
            Matrix.CreateFromAxisAngle(ref axis, MathHelper.ToRadians(mRotation.X), out xrot);
            axis = Vector3.UnitY;
            Matrix.CreateFromAxisAngle(ref axis, MathHelper.ToRadians(mRotation.Y), out yrot);
            axis = Vector3.UnitZ;
            Matrix.CreateFromAxisAngle(ref axis, MathHelper.ToRadians(mRotation.Z), out zrot);

            mTransform = Matrix.Identity;

            mTransform.M11 = mScale.X;
            mTransform.M22 = mScale.Y;
            mTransform.M33 = mScale.Z;

            mTransform = mTransform * xrot * yrot * zrot;
            mTransform.Translation = position;
        }
    };
}
