/*
 * Holds one viewport's per-frame queues: a render-node list for each draw group and a fixed array
 * of lights. Renderer fills them through AddDrawNode, its own sprite and text code and
 * AddLightNode, then reads them while rendering and picking lights. FlushQueues then returns every
 * queued node and context to Renderer's pools. Init must run before anything is added.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib
{
    public sealed class ViewportInfo
    {
        private Viewport mViewport;
        internal Viewport Viewport
        {
            get { return mViewport; }
            set { mViewport = value; }
        }

        internal LightNode[] lightNodeQueue = null;
        internal LightNode[] LightNodeQueue
        {
            get { return lightNodeQueue; }
            private set { lightNodeQueue = value; }
        }

        internal int NumLightNodes { get; private set; }
        
        /// <summary>
        /// One list per draw group, indexed by the group's integer value. Init creates the Opaque
        /// and Transparent lists.
        /// </summary>
        internal List<RenderNode>[] RenderNodeQueues = new List<RenderNode>[DrawGroupHelper.Count];
        
        public ViewportInfo()
        {
           
        }

        public void Init(int numDrawnodeOpaque, int numDrawnodeTransparent, uint num_lightnodes)
        {
            RenderNodeQueues[(int)DrawGroup.Opaque]      = new List<RenderNode>(numDrawnodeOpaque);
            RenderNodeQueues[(int)DrawGroup.Transparent] = new List<RenderNode>(numDrawnodeTransparent);            
            LightNodeQueue = new LightNode[num_lightnodes];
            // Starts at 1 because index 0 is kept for the single directional light.
            NumLightNodes = 1;
        }

        internal void AddDrawNode(int sort_key, DrawGroup group, RenderCallBack callback, RenderContext context)
        {
            RenderNode node = Renderer.Instance.RenderNodePool.Get();
            node.Type = RenderNodeType.Model;
            node.Context = context;
            node.RenderCallBack = callback;
            // Opaque models start from 1000 and transparent ones from 1, and the caller's sort_key
            // is then added: sort_key 5 gives 1005 when opaque or 6 when transparent.
            node.SortKey = group == DrawGroup.Opaque ? 1000 : 1;
            node.SortKey += sort_key;

            RenderNodeQueues[(int)group].Add(node);
        }

        /// <summary>
        /// A directional light overwrites slot 0, so only the last directional light submitted in a
        /// frame is kept. Other types go to the next free slot. Example: directional, point, point
        /// leaves lights at 0, 1 and 2, with NumLightNodes at 3. The array length is fixed in Init.
        /// </summary>
        internal void AddLightNode(LightType type, ref BoundingSphere boundingSphere, ref Color colour, ref Vector4 param)
        {
            bool setOneDirectionalLight = type == LightType.Directional;
            int queueIndex = setOneDirectionalLight ? 0 : NumLightNodes;

            LightNodeQueue[queueIndex].Type = type;
            LightNodeQueue[queueIndex].BoundingSphere = boundingSphere;
            LightNodeQueue[queueIndex].Colour = colour.ToVector3();
            LightNodeQueue[queueIndex].Param = param;

            if (!setOneDirectionalLight) { ++NumLightNodes; }
        }

        internal void FlushQueues()
        {
            Renderer renderer = Renderer.Instance;

            for (int drawGroupI = 0; drawGroupI < DrawGroupHelper.Count; ++drawGroupI)
            {                
                for (int rni = 0; rni < RenderNodeQueues[drawGroupI].Count; ++rni)
                {
                    RenderNode rNode = RenderNodeQueues[drawGroupI][rni];
                    // Each context is cleared before it goes back to the pool that matches the
                    // node's type.
                    rNode.Context.Clear();

                    switch (rNode.Type)
                    {
                        case RenderNodeType.Model:
                            renderer.ModelNodePool.Return(rNode.Context as ModelNodeContext);                            
                            break;

                        case RenderNodeType.Sprite:
                            renderer.SpriteNodeContextPool.Return(rNode.Context as SpriteNodeContext);
                            break;

                        case RenderNodeType.Text:
                            renderer.TextNodeContextPool.Return(rNode.Context as TextNodeContext);
                            break;

                        default:
                            break;
                    }

                    renderer.RenderNodePool.Return(rNode);
                }
                
                RenderNodeQueues[drawGroupI].Clear();
            }

            NumLightNodes = 1;
            // Slot 0 is reset so that a frame without a directional light doesn't reuse the
            // previous frame's one.
            LightNodeQueue[0] = new LightNode();
        }
    }    
}
