/*
 * Holds the render targets, depth format and per-viewport settings used when rendering. The target
 * and depth getters are internal while their setters are public, so code outside the library can
 * set these but not read them back. The target array starts with one empty slot, and ViewportInfos
 * stays null until Init fills it with num_viewports new ViewportInfo objects.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib
{
    public sealed class RenderTargetInfo
    {
        private const int MAX_MULTIPLE_RENDERTARGETS = 1;

        public RenderTarget2D[] RenderTargets
        {
            internal get { return mRenderTargets; }
            set { mRenderTargets = value; }
        }

        public DepthFormat DepthStencilRenderTarget
        {
            internal get { return mDepthStencilBuffer; }
            set { mDepthStencilBuffer = value; }
        }

        public ViewportInfo[] ViewportInfos
        {
            get { return mViewportInfos; }
        }

        private RenderTarget2D[] mRenderTargets = new RenderTarget2D[MAX_MULTIPLE_RENDERTARGETS];
        private DepthFormat mDepthStencilBuffer;
        private ViewportInfo[] mViewportInfos;

        public void Init(int num_viewports)
        {
            mViewportInfos = new ViewportInfo[num_viewports];
            for (int i = 0; i < num_viewports; i++)
            {
                mViewportInfos[i] = new ViewportInfo();
            }
        }
    }
}
