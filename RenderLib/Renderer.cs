/*
 * Collects draw requests during a frame into pooled render nodes and replays them in Draw.
 * DrawModel, DrawSprite and DrawText take a node and a context from the pools and queue it on the
 * first viewport of render target 0, and SubmitLightNode records lights there as well. Draw clears
 * the screen, sorts and runs the opaque queue and then the transparent one, grouping consecutive
 * sprite and text nodes into SpriteBatch runs. It then resets the 2D depth counters and returns
 * the queued nodes and contexts to their pools. EffectParameterInfoManager caches the
 * semantic-tagged parameters of each effect for UpdateEffectParameters.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SystemLib.DataStructure;

namespace RenderLib
{
    public sealed class Renderer
    {
        public const int MAX_TEXTURE_STAGES = 4;

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Null until Create runs and again after Clean. Create replaces any earlier instance.
        /// </summary>
        private static Renderer mInstance = null;
        public static Renderer Instance
        { 
            get { return mInstance; }
        }

        public bool ShowSafeZone = false;

        /// <summary>
        /// Draw calls take nodes and contexts from these pools, and ViewportInfo.FlushQueues gives
        /// them back after each Draw, so the objects are reused across frames.
        /// </summary>
        internal Pool<RenderNode> RenderNodePool = new Pool<RenderNode>(512);
        internal Pool<ModelNodeContext> ModelNodePool = new Pool<ModelNodeContext>(64);
        internal Pool<SpriteNodeContext> SpriteNodeContextPool = new Pool<SpriteNodeContext>(128);
        internal Pool<TextNodeContext> TextNodeContextPool = new Pool<TextNodeContext>(256);
        
        public Color ClearColor = Color.CornflowerBlue;

        private Matrix viewMatrix = Matrix.Identity;
        private Matrix projectionMatrix = Matrix.Identity;
        /// <summary>
        /// Rebuilt only in the ProjectionMatrix setter, from whatever view matrix is set at that
        /// moment.
        /// </summary>
        private BoundingFrustum mBoundingFrustum = new BoundingFrustum(Matrix.Identity);
        
        private Vector3 cameraPosition = Vector3.Zero;
        /// <summary>
        /// Sized in Init. Draw calls only ever write to element 0 and its first viewport, while
        /// sorting, rendering and flushing walk all elements.
        /// </summary>
        private RenderTargetInfo[] mRenderTargetInfos = null;
        public RenderTargetInfo[] RenderTargetInfos
        { 
            get { return mRenderTargetInfos; }
        }

        /// <summary>
        /// Captured in Init from the device: the first bound render target, or null when none is
        /// bound, together with the back buffer's depth format.
        /// </summary>
        private RenderTarget2D mDefaultRenderTarget = null;
        private DepthFormat mDefaultDepthStencilBuffer = DepthFormat.None;
        internal SpriteBatch SpriteBatch = null;
        private EffectParameterInfoManager mEffectParameterInfoManager = null;

        private Rectangle tempRectangle;
        /// <summary>
        /// True between a SpriteBatch.Begin and its End inside RenderRenderNodes, which lets a run
        /// of sprite and text nodes share one batch.
        /// </summary>
        private bool IsSpriteBatchActive;

        /// <summary>
        /// Holds a running depth for each 2D layer, indexed by the layer's integer value. Each
        /// sprite or text submission reads its layer's value and then lowers it by one step, so
        /// later submissions in the same layer get smaller depths. Flush2DNodes restores the start
        /// depths after each Draw.
        /// </summary>
        private float[] Node2DCurrentDepth = new float[] { Settings.Node2DStartDepth[(int)Node2D.Layer.Background],
                                                           Settings.Node2DStartDepth[(int)Node2D.Layer.Middle],
                                                           Settings.Node2DStartDepth[(int)Node2D.Layer.Foreground]};
        /// <summary>
        /// Scales a 2D depth into an integer sort key. 16777216 is 2^24, so a depth of 0.5 becomes
        /// key 8388608.
        /// </summary>
        private static readonly float Node2DSortKeyMultiplier = 16777216.0f;
        /// <summary>
        /// Lowers a layer's depth by exactly one sort-key unit per submission. After the 0.5
        /// example, the next node gets depth 0.5 - 1/16777216 and key 8388607.
        /// </summary>
        private static readonly float Node2DDepthToNextNode = -1.0f / Node2DSortKeyMultiplier;

        /// <summary>
        /// Indexed by the draw group's integer value when a SpriteBatch run begins. The first entry
        /// pairs opaque blending with depth writes, and the second pairs non-premultiplied alpha
        /// blending with read-only depth.
        /// </summary>
        private static readonly BlendState[] SpriteBlendModes = new BlendState[] { BlendState.Opaque,
                                                                                             BlendState.NonPremultiplied };
        private static readonly DepthStencilState[] SpriteZWrites = new DepthStencilState[] { DepthStencilState.Default, DepthStencilState.DepthRead };

        /// <summary>
        /// Sets up the game's GraphicsDeviceManager and then builds the singleton. The device
        /// itself is handed over later through Init, which must run before any drawing.
        /// </summary>
        public static void Create(Game game)
        {
            GraphicsDeviceManager graphicsDeviceManager = new GraphicsDeviceManager(game);
            graphicsDeviceManager.PreferMultiSampling = true;
            // at most 4x, as on the Xbox 360 (MonoGame would ask for 32 samples, which GL drivers may refuse)
            graphicsDeviceManager.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = Math.Min(e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount, 4);

            graphicsDeviceManager.PreferredBackBufferWidth = 1280;
            graphicsDeviceManager.PreferredBackBufferHeight = 720;
            graphicsDeviceManager.PreferredBackBufferFormat = SurfaceFormat.Bgr32;

            Create();
        }

        /// <summary>
        /// Builds a fresh singleton, dropping any earlier one along with its pools and queues, and
        /// creates the effect-parameter cache and the semantic manager. The queues do not exist
        /// until Init runs.
        /// </summary>
        public static void Create()
        {
            mInstance = new Renderer();
            mInstance.mEffectParameterInfoManager = new EffectParameterInfoManager(50);
            EffectParameterSemanticManager.Create();
        }

        /// <summary>
        /// Only clears the singleton reference, so Instance returns null until Create runs again.
        /// </summary>
        public static void Clean()
        {
            mInstance = null;
        }

        /// <summary>
        /// Binds the renderer to a device and builds num_rendertargets render-target entries, each
        /// with one viewport. Each viewport's queues are presized from Settings, and its light
        /// array holds TEMP_LIGHTNODE_SIZE slots. Also creates the SpriteBatch and the white
        /// texture. Call once after Create and before any Draw* or Draw call. num_rendertargets
        /// must be at least 1, because draw calls write to entry 0.
        /// </summary>
        public void Init(int num_rendertargets, GraphicsDevice graphics_device)
        {
            GraphicsDevice = graphics_device;
            
            // GetRenderTargets returns an empty array when drawing goes to the back buffer, which
            // gives null here.
            mDefaultRenderTarget = GraphicsDevice.GetRenderTargets().Length > 0 ? (RenderTarget2D)GraphicsDevice.GetRenderTargets()[0].RenderTarget : null;
            mDefaultDepthStencilBuffer = GraphicsDevice.PresentationParameters.DepthStencilFormat;

            mRenderTargetInfos = new RenderTargetInfo[num_rendertargets];
            for (int i = 0; i < num_rendertargets; ++i)
            {
                mRenderTargetInfos[i] = new RenderTargetInfo();                
                mRenderTargetInfos[i].Init(1);
                // The transparent capacity covers both background and foreground transparent
                // sprites, because both land in the single Transparent list.
                mRenderTargetInfos[i].ViewportInfos[0].Init(Settings.InitialSpriteNodeOpaqueQueueSize,
                    Settings.InitialSpriteNodeBackgroundTransparencyQueueSize + Settings.InitialSpriteNodeForegroundTransparencyQueueSize, TEMP_LIGHTNODE_SIZE);
            }

            SpriteBatch = new SpriteBatch(GraphicsDevice);
            // Every texel is Color.White, so a tint color drawn with this texture comes through
            // unchanged.
            WhiteImage = new Texture2D(GraphicsDevice, 2, 2, false, SurfaceFormat.Color);
            uint[] pixels = new uint[4];
            pixels[0] = pixels[1] = pixels[2] = pixels[3] = Color.White.PackedValue;

            WhiteImage.SetData(pixels);

        }
        
        /// <summary>
        /// Must be called for each effect before UpdateEffectParameters is used with it.
        /// Registering the same effect again does nothing.
        /// </summary>
        public void RegisterEffectParameters(Effect effect)
        {
            mEffectParameterInfoManager.Register(effect);
        }

        #region Scene Parameters
        public Texture2D WhiteImage { get; private set; }

        public Matrix ViewMatrix
        { 
            get { return viewMatrix; }
            set { viewMatrix = value; }
        }

        public Matrix ProjectionMatrix
        { 
            get { return projectionMatrix;}
            // Also rebuilds the culling frustum from the current view matrix, so set ViewMatrix
            // first when both change. Setting only ViewMatrix leaves the frustum on the old view.
            set
            {
                projectionMatrix = value;
                mBoundingFrustum.Matrix = viewMatrix * projectionMatrix;
            }
        }

        /// <summary>
        /// Computed on each read, in XNA's row-vector order: a point is transformed by the view
        /// first, then by the projection.
        /// </summary>
        public Matrix ViewProjectionMatrix
        {
            get { return viewMatrix * projectionMatrix; }
        }

        public Vector3 CameraPosition
        {
            get{ return cameraPosition; }
            set{ cameraPosition = value;}
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Queues a model on the first viewport of render target 0, with layer added to the node's
        /// sort key. In ViewportInfo.AddDrawNode, an opaque model on layer 5 gets key 1005 and a
        /// transparent one gets key 6. world is a struct copied into the pooled context, so the
        /// caller may change its matrix afterwards.
        /// </summary>
        public void DrawModel(int hash, Model model, DrawGroup group, int layer, RenderCallBack callback, ref Matrix world)
        {
            bool drawModel = true;

            if (drawModel)
            {
                ModelNodeContext context = ModelNodePool.Get();
                context.Model = model;
                context.Hash = hash;

                context.World = world;

                mRenderTargetInfos[0].ViewportInfos[0].AddDrawNode(layer, group, callback, context);
            }
        }

        public void DrawSprite(Node2D.Layer layer, Vector2 position, Texture2D sprite, Color color, DrawGroup drawGroup)
        {
            DrawSprite(layer, ref position, sprite, ref color, SpriteEffects.None, drawGroup);
        }

        public void DrawSprite(Node2D.Layer layer, ref Vector2 position, Texture2D sprite, ref Color color, DrawGroup drawGroup)
        {
            DrawSprite(layer, ref position, sprite, ref color, SpriteEffects.None, drawGroup);
        }
        
        /// <summary>
        /// Draws the whole sprite at its native size. The position is truncated toward zero to form
        /// the destination rectangle, so 12.7 becomes 12 and -0.5 becomes 0.
        /// </summary>
        public void DrawSprite(Node2D.Layer layer, ref Vector2 position, Texture2D sprite, ref Color color, SpriteEffects effect, DrawGroup drawGroup)
        {
            tempRectangle.X = (int)position.X;
            tempRectangle.Y = (int)position.Y;
            tempRectangle.Width = sprite.Width;
            tempRectangle.Height = sprite.Height;

            // tempRectangle is a shared field overwritten on every call, and its value is copied
            // into the context before the next call changes it.
            DrawSprite(layer, ref tempRectangle, null, sprite, ref color, effect, drawGroup);
        }
        
        public void DrawSprite(Node2D.Layer layer, ref Rectangle destination, Texture2D sprite, ref Color color, DrawGroup drawGroup) 
        {
            DrawSprite(layer, ref destination, null, sprite, ref color, drawGroup);
        }

        public void DrawSprite(Node2D.Layer layer, ref Rectangle destination, Rectangle? sourceRect, Texture2D sprite, ref Color color, DrawGroup drawGroup)
        {
            Vector2 origin = Vector2.Zero;
            DrawSprite(layer, ref destination, sourceRect, sprite, ref color, 0.0f, ref origin, drawGroup);
        }

        public void DrawSprite(Node2D.Layer layer, ref Rectangle destination, Rectangle? sourceRect, Texture2D sprite, ref Color color, SpriteEffects effect, DrawGroup drawGroup)
        {
            Vector2 origin = Vector2.Zero;
            DrawSprite(layer, ref destination, sourceRect, sprite, ref color, 0.0f, ref origin, effect, drawGroup);
        }
        
        public void DrawSprite(Node2D.Layer layer, ref Rectangle destination, Rectangle? sourceRect, Texture2D sprite, ref Color color, float rotation, ref Vector2 origin, DrawGroup drawGroup)
        {
            DrawSprite(layer, ref destination, sourceRect, sprite, ref color, rotation, ref origin, SpriteEffects.None, drawGroup);
        }
        
        /// <summary>
        /// Every DrawSprite overload ends here. Takes a node and a sprite context from the pools,
        /// stamps the layer's current depth, and queues the node in the given draw group of
        /// viewport 0 on target 0. The SpriteBatch draw itself happens later in RenderRenderNodes,
        /// through RenderSpriteCallback.
        /// </summary>
        public void DrawSprite(Node2D.Layer layer, ref Rectangle destination, Rectangle? sourceRect, Texture2D sprite, ref Color color, float rotation, ref Vector2 origin, SpriteEffects effect, DrawGroup drawGroup)
        {
            int layer_index = (int)layer;

            // Create render node
            RenderNode node = RenderNodePool.Get();
            
            // Create context
            SpriteNodeContext context = SpriteNodeContextPool.Get();
            context.SpriteBatch = SpriteBatch;
            context.DestRect = destination;
            context.SourceRect = sourceRect;
            context.Sprite = sprite;
            context.Color = color;
            context.Depth = Node2DCurrentDepth[layer_index];
            context.Rotation = rotation;
            context.Origin = origin;
            context.Effect = effect;
            
            // The depth is advanced after it is read, so the next sprite or text in this layer
            // sorts one key unit away.
            Node2DCurrentDepth[layer_index] += Node2DDepthToNextNode;
           
            // Intialize node            
            node.Type = RenderNodeType.Sprite;
            // The cast truncates toward zero. Consecutive submissions in a layer differ by one
            // key, because each depth step is 1/16777216.
            node.SortKey = (int)(context.Depth * Node2DSortKeyMultiplier);
            node.Context = context;
            node.RenderCallBack = RenderNode2DCallbacks.RenderSpriteCallback;
            // Sprites use the caller's draw group, unlike text, which always goes to Transparent.
            RenderTargetInfos[0].ViewportInfos[0].RenderNodeQueues[(int)drawGroup].Add(node);

        }
        
        /// <summary>
        /// Shortcut for text drawn at scale 1 with no rotation.
        /// </summary>
        public void DrawText(Node2D.Layer layer, ref Vector2 position, SpriteFont font, ref Color color, string text)
        {
            Vector2 rotationOrigin = Vector2.Zero;
            DrawText(layer, ref position, font, ref color, text, 1.0f, 0.0f, ref rotationOrigin);
        }

        /// <summary>
        /// Mirrors the final DrawSprite: a pooled node and text context, the layer's current depth
        /// followed by a one-step decrease, and the same depth-to-key conversion.
        /// </summary>
        public void DrawText(Node2D.Layer layer, ref Vector2 position, SpriteFont font, ref Color color, string text, float scale, float rotation, ref Vector2 rotationOrigin)
        {
            int layer_index = (int)layer;

            RenderNode node = RenderNodePool.Get();
            TextNodeContext context = TextNodeContextPool.Get();
            context.SpriteBatch = SpriteBatch;
            context.Position = position;
            context.Font = font;
            context.Color = color;
            context.Text = text;
            context.Scale = scale;
            context.Rotation = rotation;
            context.RotationOrigin = rotationOrigin;
            context.Depth = Node2DCurrentDepth[layer_index];
            
            Node2DCurrentDepth[layer_index] += Node2DDepthToNextNode;

            node.Type = RenderNodeType.Text;
            node.SortKey = (int)(context.Depth * Node2DSortKeyMultiplier);
            node.Context = context;
            node.RenderCallBack = RenderNode2DCallbacks.RenderTextCallback;
            // Text is always queued as transparent, so its SpriteBatch run uses alpha blending and
            // read-only depth whatever its layer.
            RenderTargetInfos[0].ViewportInfos[0].RenderNodeQueues[(int)DrawGroup.Transparent].Add(node);

        }

        /// <summary>
        /// Records a light for this frame on viewport 0 of target 0. A directional light replaces
        /// slot 0, and other types are appended. FlushQueues clears the lights after Draw, so they
        /// must be submitted every frame before Draw.
        /// </summary>
        public void SubmitLightNode(LightType light_type, ref BoundingSphere boundingSphere, ref Color color, ref Vector4 other_param)
        {
            mRenderTargetInfos[0].ViewportInfos[0].AddLightNode(light_type, ref boundingSphere, ref color,ref other_param);
        }

        /// <summary>
        /// Sorts and runs one draw group's queue on every viewport of every target. Consecutive
        /// sprite and text nodes share one SpriteBatch Begin/End run. A non-sprite node ends the
        /// open run, and the next sprite or text node begins a new one with the group's blend and
        /// depth state. Deferred mode keeps the sorted queue order within a run.
        /// </summary>
        private void RenderRenderNodes(DrawGroup drawGroup)
        {
            for (int ri = 0; ri < RenderTargetInfos.Length; ++ri)
            {
                RenderTargetInfo rt_info = RenderTargetInfos[ri];

                for (int vi = 0; vi < rt_info.ViewportInfos.Length; ++vi)
                {
                    ViewportInfo viewport_info = rt_info.ViewportInfos[vi];

                    List<RenderNode> renderQueue = viewport_info.RenderNodeQueues[(int)drawGroup];

                    if (drawGroup == DrawGroup.Opaque)
                    {
                        // The opaque and transparent queues are ordered by different comparers,
                        // and the callbacks below run in the resulting order.
                        renderQueue.Sort(RenderNode.SortFrontToBack);
                    }
                    else
                    {
                        renderQueue.Sort(RenderNode.SortBackToFront);
                    }
                    
                    for (int i = 0; i < renderQueue.Count; ++i)
                    {
                        bool nodeIsSprite = renderQueue[i].Type == RenderNodeType.Sprite ||
                                            renderQueue[i].Type == RenderNodeType.Text;
                                        
                        if (IsSpriteBatchActive == true)
                        {
                            if (nodeIsSprite == false)
                            {
                                // End issues the batched sprites before the 3D node draws, which
                                // keeps the queue's order on screen.
                                SpriteBatch.End();

                                IsSpriteBatchActive = false;
                            }
                        }
                        else
                        {
                            if (nodeIsSprite == true)
                            {
                                SpriteBatch.Begin(SpriteSortMode.Deferred,
                                                     SpriteBlendModes[(int)drawGroup],
                                                     null, SpriteZWrites[(int)drawGroup], null);

                                IsSpriteBatchActive = true;
                            }
                        }

                        // Each node draws through its own callback. Sprite and text nodes carry
                        // this SpriteBatch in their context, so they draw into the run opened
                        // above.
                        renderQueue[i].RenderCallBack(renderQueue[i]);
                    }
                }
            }

            // Closes a run still open after the last node, so its sprites are issued and the next
            // RenderRenderNodes call starts with no active batch.
            if (IsSpriteBatchActive == true)
            {
                SpriteBatch.End();

                IsSpriteBatchActive = false;
            }
        }

        private void SortDrawNodes()
        {
            for (int ri = 0; ri < RenderTargetInfos.Length; ++ri)
            {
                RenderTargetInfo rt_info = RenderTargetInfos[ri];

                for (int vi = 0; vi < rt_info.ViewportInfos.Length; ++vi)
                {
                    ViewportInfo viewport_info = rt_info.ViewportInfos[vi];
                }
            }
        }

        // Temp arrays for lighting
        private LightNode[] tempLightNodes = new LightNode[TEMP_LIGHTNODE_SIZE];
        /// <summary>
        /// Scratch arrays for FindOneDirectionalAndThreePointLights, sized like each viewport's
        /// light array so that every point light fits.
        /// </summary>
        private float[] tempLightDistances = new float[TEMP_LIGHTNODE_SIZE];
        /// <summary>
        /// Static readonly fields are initialised before any instance exists, so the instance field
        /// initialisers above already see 128.
        /// </summary>
        private static readonly uint TEMP_LIGHTNODE_SIZE = 128;
        
        /// <summary>
        /// Copies the directional light from queue slot 0 into lightingInfo slot 0, then puts the
        /// three point lights nearest worldPosition into slots 1 to 3. Example: point lights at
        /// squared distances 9, 1, 25 and 4 fill slots 1 to 3 with the lights at 1, 4 and 9. With
        /// fewer than three point lights, the unused slots keep whatever lightingInfo held before.
        /// lightingInfo's arrays need at least four entries.
        /// </summary>
        public void FindOneDirectionalAndThreePointLights(LightingInfo lightingInfo, ref Vector3 worldPosition)
        {
            LightNode[] lightNodeQueue = RenderTargetInfos[0].ViewportInfos[0].LightNodeQueue;
            int numLightNodes = RenderTargetInfos[0].ViewportInfos[0].NumLightNodes;

            lightingInfo.Positions[0] = lightNodeQueue[0].BoundingSphere.Center;
            lightingInfo.Colours[0] = lightNodeQueue[0].Colour;
            lightingInfo.Params[0] = lightNodeQueue[0].Param;

            int numPointLights = 0;
            // Point lights start at index 1 because slot 0 is kept for the directional light, and
            // NumLightNodes counts that slot too.
            for (int li = 1; li < numLightNodes; ++li)
            {
                bool useNode = true;
                if(useNode == true)
                {
                    // Squared distance skips the square root and still ranks lights in the same
                    // order as true distance.
                    Vector3.DistanceSquared(ref worldPosition, ref lightNodeQueue[li].BoundingSphere.Center, out tempLightDistances[numPointLights]);
                    tempLightNodes[numPointLights++] = lightNodeQueue[li];
                }
            }

            // Sorts the distances ascending and moves each light together with its distance. Only
            // the first numPointLights entries are sorted, so leftovers from earlier calls are
            // ignored.
            Array.Sort<float, LightNode>(tempLightDistances, tempLightNodes, 0, numPointLights);           
            for (int li = 0; li < numPointLights && li < 3; ++li)
            {
                lightingInfo.Positions[li + 1] = tempLightNodes[li].BoundingSphere.Center;
                lightingInfo.Colours[li + 1] = tempLightNodes[li].Colour;
                lightingInfo.Params[li + 1] = tempLightNodes[li].Param;
            }
        }
       
        /// <summary>
        /// Walks the effect's cached semantic parameters and updates only those whose semantic maps
        /// to the RenderLib handler. The effect must have been registered first, because the
        /// Hashtable lookup returns null for an unknown effect. world and lightingInfo are only
        /// read.
        /// </summary>
        public void UpdateEffectParameters(Effect effect, ref Matrix world, LightingInfo lightingInfo)
        {
            // Update Renderlib parameters
            EffectParameterSemanticManager parameterSemanticManager = EffectParameterSemanticManager.Instance;
            EffectParameterInfoCollection collection = mEffectParameterInfoManager[effect];
            System.Collections.IEnumerator pcEnum = collection.Enumerator;
            while (pcEnum.MoveNext())
            {
                EffectParameterInfo paramInfo = (EffectParameterInfo)pcEnum.Current;
                EffectParameterHandlerType handlerType = parameterSemanticManager.GetParameterHandlerType(paramInfo.Semantic);

                if (handlerType == EffectParameterHandlerType.RenderLib)
                {
                    UpdateRenderlibEffectParameters(paramInfo, ref world, lightingInfo);
                }
            }
        }

        /// <summary>
        /// Maps each semantic to a value from the renderer's camera state, the given world matrix
        /// or lightingInfo. Semantics without a case are left unchanged.
        /// </summary>
        private void UpdateRenderlibEffectParameters(EffectParameterInfo param_info, ref Matrix world, LightingInfo lightingInfo)
        {
            switch (param_info.Semantic)
            {
                case EffectParameterSemantic.CAMERAPOS:
                    param_info.EffectParameter.SetValue(CameraPosition);
                    break;

                case EffectParameterSemantic.WORLD:
                    param_info.EffectParameter.SetValue(world);
                    break;

                case EffectParameterSemantic.WORLDINVERSE:
                    // The inverse is recomputed on every call that has this semantic, and world
                    // needs to be invertible for a meaningful result.
                    param_info.EffectParameter.SetValue(Matrix.Invert(world));
                    break;

                case EffectParameterSemantic.VIEWPROJECTION:
                    param_info.EffectParameter.SetValue(ViewProjectionMatrix);
                    break;

                case EffectParameterSemantic.VIEW:
                    param_info.EffectParameter.SetValue(ViewMatrix);
                    break;

                case EffectParameterSemantic.PROJECTION:
                    param_info.EffectParameter.SetValue(ProjectionMatrix);
                    break;

                case EffectParameterSemantic.WORLDVIEWPROJECTION:
                    // World first, then view and projection, which matches XNA's row-vector
                    // multiplication order.
                    param_info.EffectParameter.SetValue(world * ViewProjectionMatrix);
                    break;
                    
                case EffectParameterSemantic.LIGHTPOSITION:
                    param_info.EffectParameter.SetValue(lightingInfo.Positions);
                    break;
                    
                case EffectParameterSemantic.LIGHTCOLOUR:
                    param_info.EffectParameter.SetValue(lightingInfo.Colours);
                    break;
                    
                case EffectParameterSemantic.LIGHTPARAM:
                    param_info.EffectParameter.SetValue(lightingInfo.Params);
                    break;
                    
                case EffectParameterSemantic.QUADCONTROL:
                    // Taken from the public QuadControl field, which callers set before updating
                    // parameters.
                    param_info.EffectParameter.SetValue(QuadControl);
                    break;
                    
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs one frame: clear, draw the opaque queues and then the transparent ones, then reset
        /// the 2D depths and return the queued nodes to their pools. Everything queued since the
        /// last Draw is drawn once and then discarded, so callers resubmit it each frame.
        /// </summary>
        public void Draw()
        {
            SortDrawNodes();

            // Clears color, sets depth to the far value 1.0 and stencil to 0 on whatever render
            // target is currently set.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, ClearColor , 1.0f, 0);

            // Opaque runs first, so transparent sprite runs, which read depth without writing it,
            // test against what the opaque pass left.
            RenderRenderNodes(DrawGroup.Opaque);
            RenderRenderNodes(DrawGroup.Transparent);

            if (ShowSafeZone)
            {
                DrawSafeZone();
            }

            Flush2DNodes();
            // Must come after both render passes, because it clears contexts and returns them to
            // pools that the next frame's draw calls reuse.
            FlushDrawNodes();
        }

        private void DrawSafeZone()
        {
        }

        /// <summary>
        /// Hands every viewport's nodes and contexts back to the pools and resets that viewport's
        /// lights.
        /// </summary>
        private void FlushDrawNodes()
        {
            for (int ri = 0; ri < RenderTargetInfos.Length; ++ri)
            {
                RenderTargetInfo rt_info = RenderTargetInfos[ri];

                for (int vi = 0; vi < rt_info.ViewportInfos.Length; ++vi)
                {
                    rt_info.ViewportInfos[vi].FlushQueues();
                }
            }
        }

        /// <summary>
        /// Restores each layer's start depth so the next frame's 2D nodes get the same keys.
        /// Without this, depths would keep falling frame after frame.
        /// </summary>
        private void Flush2DNodes()
        {
            Node2DCurrentDepth[0] = Settings.Node2DStartDepth[0];
            Node2DCurrentDepth[1] = Settings.Node2DStartDepth[1];
            Node2DCurrentDepth[2] = Settings.Node2DStartDepth[2];
        }
        #endregion

        /// <summary>
        /// Sent to shaders that have the QUADCONTROL semantic.
        /// </summary>
        public Vector4 QuadControl;

        private Texture2D renderTargetTexture = null;
        
        /// <summary>
        /// Creates a new texture on each call, copies the current back buffer into it as Color data
        /// with one entry per pixel, and keeps a reference to the latest texture in
        /// renderTargetTexture.
        /// </summary>
        public Texture2D getBackBuffer()
        {            
            renderTargetTexture = new Texture2D(GraphicsDevice, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight, false, GraphicsDevice.PresentationParameters.BackBufferFormat); 

            Color[] backBuffer = new Color[renderTargetTexture.Width * renderTargetTexture.Height];
            GraphicsDevice.GetBackBufferData(backBuffer);
            renderTargetTexture.SetData(backBuffer);

            return renderTargetTexture;
        }
    }    
}

namespace RenderLib
{
    /// <summary>
    /// Caches, for each Effect instance, a collection of that effect's parameters that carry a
    /// semantic, keyed by the semantic string.
    /// </summary>
    internal sealed class EffectParameterInfoManager
    {
        public EffectParameterInfoManager(int capacity)
        {
            mEffectParameterGroups = new Hashtable(capacity);
        }

        /// <summary>
        /// Returns null for an effect that was never registered, because Hashtable yields null for
        /// a missing key.
        /// </summary>
        public EffectParameterInfoCollection this[Effect effect]
        {
            get
            {
                return (EffectParameterInfoCollection)mEffectParameterGroups[effect];
            }
        }

        /// <summary>
        /// Builds the collection only the first time an effect is seen.
        /// </summary>
        public void Register(Effect effect)
        {
            if (!mEffectParameterGroups.ContainsKey(effect))
            {
                AddEffectParameterInfoCollection(effect);
            }
        }

        private void AddEffectParameterInfoCollection(Effect effect)
        {
            EffectParameterInfoCollection eparam_coll;

            eparam_coll = new EffectParameterInfoCollection(effect.Parameters.Count);

            mEffectParameterGroups[effect] = eparam_coll;
            
            foreach (EffectParameter xep in effect.Parameters)
            {
                // Parameters with a null or empty semantic are skipped, so only semantic-tagged
                // parameters can be updated through the renderer.
                if (xep.Semantic != null && xep.Semantic.Length > 0)
                {
                    eparam_coll[xep.Semantic] = new EffectParameterInfo(xep);
                }
            }
            
            eparam_coll.Freeze();
        }
        
        private Hashtable mEffectParameterGroups;
    }
}
