/*
 * Defines the renderable interface and an avatar component that draws an animated avatar through
 * the renderer. The avatar is inert until GenerateAvatar supplies an AvatarRenderer and an
 * AvatarDescription. After that, Update advances the current animation and copies its bone
 * matrices, and Draw submits a draw node carrying a callback to Render, which draws the avatar
 * with those bones. The animations are four preset clips kept in a dictionary keyed by preset
 * name. ChangeAnimation and ResetAnimations switch among them, and a one-shot clip falls back to
 * the previous clip when it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Xml;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using ComponentLib.ComponentSystem;
using RenderLib;

namespace ComponentLib.Components
{
    public abstract class ICmpRenderable : IComponent
    {
        protected static void RegisterInterface(ComponentType comp_type)
        {
            GameObjectManager comp_mgr = GameObjectManager.Instance;

            comp_mgr.RegisterInterfaceWithComponent(InterfaceID.Renderable, comp_type);
        }

        /// <summary>
        /// DefaultValue is metadata only and sets nothing; the avatar constructor sets Visible to
        /// true itself.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public abstract bool Visible{get; set;}
        public abstract string ModelName { get; set; }
        public abstract DrawGroup DrawGroup { get; set; }
        public abstract BoundingSphere BoundingSphere { get; }
   }

    /// <summary>
    /// A Renderable Avatar used for us to render avatars that we construct in real time.
    /// </summary>
    public sealed class CmpRenderableAvatar : ICmpRenderable
    {
        private static ComponentType mType = ComponentType.RenderableAvatar;

        public override ComponentType Type
        {
            get
            {
                return mType;
            }
        }

        private bool mVisible;
        public override bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        private string mModelName;
        public override string ModelName
        {
            get
            {
                return mModelName;
            }

            set
            {
                // Empty text is stored as null, giving a single "no model" state.
                if(value != null && value != "")
                {
                    mModelName = value;
                }
                else
                {
                    mModelName = null;
                }
            }
        }

        public override DrawGroup DrawGroup { get; set; }

        public override BoundingSphere BoundingSphere
        {   
            get 
            {
                // Half the avatar's height, centred at the origin. This reads AvatarDescription,
                // which is null until GenerateAvatar runs.
                float radius = AvatarDescription.Height * 0.5f; // average
                return new BoundingSphere(Vector3.Zero, radius); 
            } 
        }

        public static IComponent Create(int object_name_hash)
        {
            return new CmpRenderableAvatar(object_name_hash);
        }

        #region Avatar Stuff

        int layer = 2;

        private AvatarDescription AvatarDescription = null;
        public AvatarRenderer AvatarRenderer = null;
        private AvatarAnimation CurrentAvatarAnimation = null;
        private AvatarAnimation PreviousAvatarAnimation = null;

        private bool LoopAnimation = true;
        private Dictionary<string, AvatarAnimation> AvatarAnimationCollection = new Dictionary<string, AvatarAnimation>();
        /// <summary>
        /// Starts empty with capacity for AvatarRenderer.BoneCount matrices. GenerateAvatar fills
        /// it, and UpdateTransforms copies only as many entries as it holds.
        /// </summary>
        List<Matrix> BoneTransforms = new List<Matrix>(AvatarRenderer.BoneCount);

        /// <summary>
        /// Render is wrapped in a delegate once in the constructor and reused for every draw
        /// submission.
        /// </summary>
        private RenderCallBack RenderCallBackCache = null;
        private LightingInfo LightingInfo = new LightingInfo();
        #endregion

        private CmpRenderableAvatar(int object_name_hash)
        {
            mVisible = true;

            mObjectNameHash = object_name_hash;

            // These four presets are the only ones stored, so ChangeAnimation with any other
            // preset fails the dictionary lookup with KeyNotFoundException.
            AvatarAnimationCollection.Add(AvatarAnimationPreset.Stand1.ToString(), new AvatarAnimation(AvatarAnimationPreset.Stand1));
            AvatarAnimationCollection.Add(AvatarAnimationPreset.Wave.ToString(), new AvatarAnimation(AvatarAnimationPreset.Wave));
            AvatarAnimationCollection.Add(AvatarAnimationPreset.Celebrate.ToString(), new AvatarAnimation(AvatarAnimationPreset.Celebrate));
            AvatarAnimationCollection.Add(AvatarAnimationPreset.Clap.ToString(), new AvatarAnimation(AvatarAnimationPreset.Clap));

            RenderCallBackCache = Render;
        }

        private CmpRenderableAvatar() {}

        public static void Clean(IComponent component) { }

        /// <summary>
        /// Resets the animations of the current Avatar.
        /// </summary>
        public void ResetAnimations()
        {
            // Both slots are set to Stand1, so a later one-shot clip has a clip to return to.
            CurrentAvatarAnimation = AvatarAnimationCollection[AvatarAnimationPreset.Stand1.ToString()];
            PreviousAvatarAnimation = AvatarAnimationCollection[AvatarAnimationPreset.Stand1.ToString()];

            // Rewinds every stored clip to its start. The loop is bounded by Count and advances
            // the enumerator once per pass.
            using (Dictionary<string, AvatarAnimation>.Enumerator it = AvatarAnimationCollection.GetEnumerator())
                for (int i = 0; i < AvatarAnimationCollection.Count; ++i)
                {
                    it.MoveNext();
                    it.Current.Value.CurrentPosition = TimeSpan.Zero;
                }

            LoopAnimation = true;
        }

        /// <summary>
        /// Generates the avatar.
        /// </summary>
        /// <param name="avatarRenderer">The avatar renderer.</param>
        /// <param name="description">The description.</param>
        public void GenerateAvatar(AvatarRenderer avatarRenderer, AvatarDescription description)
        {
            AvatarDescription = description;
            AvatarRenderer = avatarRenderer;

            // Rebuilds the list to exactly BoneCount identity matrices, so it matches the skeleton
            // that UpdateTransforms writes into.
            BoneTransforms.Clear();
            for (int i = 0; i < AvatarRenderer.BoneCount; ++i)
            {
                BoneTransforms.Add(Matrix.Identity);
            }         

            ResetAnimations();
        }

        /// <summary>
        /// Changes the animation given an <see cref="AvatarAnimationPreset"/> and a loop boolean.
        /// </summary>
        /// <param name="avatar_animation_preset">The avatar_animation preset.</param>
        /// <param name="loop_animation">Whether to repeat the animation or not.</param>
        public void ChangeAnimation(AvatarAnimationPreset avatar_animation_preset, bool loop_animation)
        {
            // A looping change keeps the clip's current position, so selecting a loop that is
            // already running does not restart it.
            if (loop_animation)
            {
                LoopAnimation = true;
                PreviousAvatarAnimation = AvatarAnimationCollection[avatar_animation_preset.ToString()];
                CurrentAvatarAnimation = AvatarAnimationCollection[avatar_animation_preset.ToString()];
            }
            else
            {
                
                // A one-shot clip is rewound and plays once, after which Update swaps in Previous,
                // which here is always Stand1. For example, ChangeAnimation(Wave, false) plays
                // Wave to its Length, then returns to a looping Stand1.
                LoopAnimation = false;
                PreviousAvatarAnimation = AvatarAnimationCollection[AvatarAnimationPreset.Stand1.ToString()];
                CurrentAvatarAnimation = AvatarAnimationCollection[avatar_animation_preset.ToString()];
                CurrentAvatarAnimation.CurrentPosition = TimeSpan.Zero;
            }
        }

        public override void Init(XmlReader node)
        {
            ReadProperties(this, typeof(CmpRenderableAvatar), node);

            // Without a model name no reset happens here; GenerateAvatar resets the animations
            // itself when the avatar is supplied.
            if (mModelName == null || mModelName == "")
            {
                return;
            }

            ResetAnimations();   
        }

        public static void RegisterComponentTypeInfo()
        {
            ICmpRenderable.RegisterInterface(mType);

            GameObjectManager comp_mgr =
                GameObjectManager.Instance;

            comp_mgr.RegisterComponentTypeInfo(mType,
                new ComponentCreator(Create),
                new ComponentCleaner(Clean));

            comp_mgr.SubscribeToMessage(mType, MessageType.Update);
            comp_mgr.SubscribeToMessage(mType, MessageType.Draw);
            comp_mgr.SubscribeToMessage(mType, MessageType.ObjectCreated);
        }

        public override MessageResult HandleMessage(MessageType msg, object msg_param)
        {
            switch (msg)
            {
                // Reset the Animation because it gets too large
                case MessageType.ObjectCreated:
                    ResetAnimations();
                    break;

                case MessageType.Update:
                    // msg_param must be the frame's GameTime, and only its ElapsedGameTime is
                    // used.
                    Update(((GameTime)msg_param).ElapsedGameTime);
                    break;

                case MessageType.Draw:
                    SubmitDrawNode();
                    break;

                default:
                    return MessageResult.Ignored;
            }
            return MessageResult.OK;
        }

        private void Update(TimeSpan elapsed)
        {
            // Nothing advances until a renderer has been supplied and has finished loading, so the
            // bone list keeps the matrices GenerateAvatar set.
            if (AvatarRenderer != null && AvatarRenderer.IsLoaded)
            {
                if (LoopAnimation)
                {
                    CurrentAvatarAnimation.Update(elapsed, true);
                }
                else
                {
                    CurrentAvatarAnimation.Update(elapsed, false);
                    // Once a one-shot clip reaches or passes its Length, the stored previous clip
                    // takes over and looping resumes.
                    if (CurrentAvatarAnimation.CurrentPosition >= CurrentAvatarAnimation.Length)
                    {
                        CurrentAvatarAnimation = PreviousAvatarAnimation;
                        LoopAnimation = true;
                    }
                }
                UpdateTransforms();
            }
        }

        private void UpdateTransforms()
        {
            ReadOnlyCollection<Matrix> BoneTransformCollection = CurrentAvatarAnimation.BoneTransforms;

            // Copies element by element into the existing list instead of replacing it, so the
            // clip must supply at least BoneTransforms.Count matrices.
            for (int i = 0; i < BoneTransforms.Count; ++i)
            {
                BoneTransforms[i] = BoneTransformCollection[i];
            }
        }

        private void SubmitDrawNode()
        {
            // No draw node is submitted while hidden or before GenerateAvatar has supplied a
            // description.
            if (!mVisible || AvatarDescription == null)
            {
                return;
            }

            ICmpEntity entity_cmp = Entity;
            // The entity transform is rebuilt on every draw, and Render reads entity_cmp.Transform
            // again, so it gets the same up-to-date matrix.
            entity_cmp.BuildTransformMatrix();

            Matrix matrix = entity_cmp.Transform;
            // A copy of the matrix goes by ref, and RenderCallBackCache, which wraps Render, is
            // handed over with the draw request.
            Renderer.Instance.DrawModel(mObjectNameHash, null, DrawGroup, layer, RenderCallBackCache, ref matrix);
        }

        private void Render(RenderNode renderNode)
        {
            ICmpEntity entity_cmp = Entity;
            Vector3 position = entity_cmp.Position;

            Renderer render = Renderer.Instance;
            // Asks the renderer to fill LightingInfo for the entity's position.
            render.FindOneDirectionalAndThreePointLights(LightingInfo, ref position);

            // Set on every call from the entity transform built in SubmitDrawNode and from the
            // renderer's current view and projection.
            AvatarRenderer.World = entity_cmp.Transform;
            AvatarRenderer.View = render.ViewMatrix;
            AvatarRenderer.Projection = render.ProjectionMatrix;

            // Draws with the bone matrices copied in UpdateTransforms and the facial expression of
            // the current clip.
            AvatarRenderer.Draw(BoneTransforms, CurrentAvatarAnimation.Expression);
        }
    }
}
