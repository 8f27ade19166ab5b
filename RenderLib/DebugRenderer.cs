/*
 * Collects debug shapes during a frame and draws them all in one DebugDraw call, after which
 * FlushBuffers empties every queue. Callers reach the single instance through Instance after
 * Create, then must call Init, which builds the queue lists and a vertex-coloured BasicEffect from
 * Renderer.Instance's device; the queue lists stay null until then. The DebugDraw* and
 * DebugAddToLineList methods append shapes to lists, and the Submit* methods each set up the
 * shared BasicEffect, or the renderer's SpriteBatch for 2D lines, and draw their queue. A triangle
 * list is supplied directly through the public TL fields. CreateModelBB stands apart: it scans a
 * model's vertex data to compute an axis-aligned box.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RenderLib
{
    /////////////////////////////
    #region Debug Renderer

    public sealed class DebugRenderer
    {
        /// <summary>
        /// One two-vertex array per DebugAddToLineList call; mLineIndexBufferList holds its
        /// matching index array at the same position.
        /// </summary>
        private List<VertexPositionColor[]> mLineVertexBufferList;
        private List<int[]> mLineIndexBufferList;
        /// <summary>
        /// Eight box corners per DebugDrawBB call, paired by position with the 24-entry edge index
        /// array in mBBIndexBufferList.
        /// </summary>
        private List<VertexPositionColor[]> mBBVertexBufferList;
        private List<int[]> mBBIndexBufferList;
        /// <summary>
        /// One GPU vertex buffer of unit circles per sphere, paired by position with
        /// mBoundingSphereList, which supplies the radius and centre applied at draw time;
        /// FlushBuffers disposes these buffers.
        /// </summary>
        private List<VertexBuffer> mBSVertexBufferList;
        private List<BoundingSphere> mBoundingSphereList;
        private BasicEffect mBasicEffect;
        private VertexDeclaration mVertexDeclaration;
        /// <summary>
        /// These five lists are parallel: entry i of each describes the same 2D line, so they must
        /// be appended and cleared together.
        /// </summary>
        private List<Vector2> lv2LineStartList;
        private List<Vector2> lv2LineEndList;
        private List<Color> lcLineColorList;
        private List<float> lfLineThickList;
        private List<float> lfLayerList;

        /// <summary>
        /// numTLVertices and numTLPrim give how much of TLPointList and TLIndices to draw; if
        /// either is zero the triangle list is skipped, and FlushBuffers zeroes both and drops the
        /// arrays after each DebugDraw.
        /// </summary>
        public int numTLVertices;
        public int numTLPrim;
        public VertexPositionColor[] TLPointList;
        public short[] TLIndices;
        internal Color mBBColour = Color.Red;
        internal Color mBSColour = Color.Green;
        /// <summary>
        /// Overwritten by each DebugDrawBS call; drawing recovers each sphere's resolution from its
        /// own buffer size, so earlier spheres are unaffected.
        /// </summary>
        internal int mSphereResolution = 30;

        /// <summary>
        /// TLRot is in degrees, converted to radians when the triangle list's world matrix is
        /// built; TLTrans is applied last as a translation.
        /// </summary>
        public Vector3 TLRot = Vector3.Zero;
        public Vector3 TLTrans = Vector3.Zero;

        /// <summary>
        /// Null until Create runs and again after Clean; Create replaces any existing instance, and
        /// the new one needs Init again.
        /// </summary>
        static DebugRenderer mInstance;
        public static DebugRenderer Instance { get { return mInstance; } }

        /// <summary>
        /// Forwards to Create(); the game argument is not read.
        /// </summary>
        public static void Create(Game game)
        {
            Create();
        }

        public static void Create()
        {
            mInstance = new DebugRenderer();
        }

        public static void Clean()
        {
            mInstance = null;
        }

        /// <summary>
        /// Must run after Create, once Renderer.Instance has a graphics device, and before any
        /// queueing call, since the lists are null until here. Calling it again replaces the lists
        /// and the effect, discarding anything queued.
        /// </summary>
        public void Init()
        {
            mBBVertexBufferList = new List<VertexPositionColor[]>();
            mBBIndexBufferList = new List<int[]>();
            mBSVertexBufferList = new List<VertexBuffer>();
            mBoundingSphereList = new List<BoundingSphere>();
            lv2LineStartList = new List<Vector2>();
            lv2LineEndList = new List<Vector2>();
            lcLineColorList = new List<Color>();
            lfLineThickList = new List<float>();
            lfLayerList = new List<float>();
            mLineVertexBufferList = new List<VertexPositionColor[]>();
            mLineIndexBufferList = new List<int[]>();

            GraphicsDevice device = Renderer.Instance.GraphicsDevice;
            mVertexDeclaration = VertexPositionColor.VertexDeclaration;

            mBasicEffect = new BasicEffect(device);
            // Vertex colouring lets each shape carry its colour in its own vertices.
            mBasicEffect.VertexColorEnabled = true;
        }

        public void DebugDrawLine(ref Vector3 min, ref Vector3 max)
        {
        }

        /// <summary>
        /// Queues one screen-space line for Submit2DLinesToGPU; depth is the SpriteBatch layer
        /// depth used for back-to-front sorting, so larger values are drawn first.
        /// </summary>
        public void DebugDraw2DLine(Vector2 startPos, Vector2 endPos, float Thickness, Color lineColor, float depth)
        {
            lv2LineStartList.Add(startPos);
            lv2LineEndList.Add(endPos);
            lcLineColorList.Add(lineColor);
            lfLineThickList.Add(Thickness);
            lfLayerList.Add(depth);
        }

        /// <summary>
        /// Each call stores its own two-vertex array with indices 0 and 1, drawn later as a single
        /// LineList primitive; SubmitLineListToGPU uses an identity world matrix, so the endpoints
        /// are world positions.
        /// </summary>
        public void DebugAddToLineList(Vector3 lStart, Vector3 lEnd, Color lColor)
        {
            VertexPositionColor[] lines = new VertexPositionColor[2];
            int[] lineIndices = new int[2];

            lines[0] = new VertexPositionColor(lStart, lColor);
            lines[1] = new VertexPositionColor(lEnd, lColor);

            lineIndices[0] = 0;
            lineIndices[1] = 1;

            mLineIndexBufferList.Add(lineIndices);
            mLineVertexBufferList.Add(lines);
        }

        /// <summary>
        /// Builds three unit circles about the origin, in the XY, XZ and YZ planes, each with
        /// sphere_resolution + 1 vertices so the last repeats the first and closes the strip.
        /// Example: resolution 30 gives a step of 2π/30 and 31 vertices per circle, 93 in all. The
        /// sphere itself is only stored; its radius and centre scale and move the circles when
        /// drawn.
        /// </summary>
        public void DebugDrawBS(ref BoundingSphere bounding_sphere, int sphere_resolution)
        {
            mSphereResolution = sphere_resolution;
            VertexPositionColor[] sphere_vertices = new VertexPositionColor[(mSphereResolution + 1) * 3];
            int index = 0;
            float stepSize = (float)(MathHelper.TwoPi / mSphereResolution);
            // The limit of 2π plus half a step lets the final step, which lands near 2π, pass
            // despite float rounding.
            for (float step = 0; step <= MathHelper.TwoPi + stepSize / 2; step += stepSize)
                sphere_vertices[index++] = new VertexPositionColor(new Vector3((float)Math.Cos(step), (float)Math.Sin(step), 0f), mBSColour);
            for (float step = 0; step <= MathHelper.TwoPi + stepSize / 2; step += stepSize)
                sphere_vertices[index++] = new VertexPositionColor(new Vector3((float)Math.Cos(step), 0f, (float)Math.Sin(step)), mBSColour);

            for (float step = 0; step <= MathHelper.TwoPi + stepSize / 2; step += stepSize)
                sphere_vertices[index++] = new VertexPositionColor(new Vector3(0f, (float)Math.Cos(step), (float)Math.Sin(step)), mBSColour);

            // Sphere vertices go into a GPU vertex buffer here, while boxes and lines stay in
            // arrays until drawn; FlushBuffers disposes this buffer.
            VertexBuffer sphere_buffer = new VertexBuffer(Renderer.Instance.GraphicsDevice, typeof(VertexPositionColor), sphere_vertices.Length, BufferUsage.None);
            sphere_buffer.SetData<VertexPositionColor>(sphere_vertices);
            mBSVertexBufferList.Add(sphere_buffer);
            mBoundingSphereList.Add(bounding_sphere);
        }

        public void DebugDrawBB(ref BoundingBox bounding_box)
        {
            // Corners 0 to 3 lie on the Min.Y face and 4 to 7 on the Max.Y face in the same order,
            // so corner k+4 sits directly above corner k.
            VertexPositionColor[] vertex_buffer = new VertexPositionColor[8];
            int[] index_buffer = new int[24];

            vertex_buffer[0] = new VertexPositionColor(new Vector3(bounding_box.Min.X, bounding_box.Min.Y, bounding_box.Min.Z), mBBColour);
            vertex_buffer[1] = new VertexPositionColor(new Vector3(bounding_box.Max.X, bounding_box.Min.Y, bounding_box.Min.Z), mBBColour);
            vertex_buffer[2] = new VertexPositionColor(new Vector3(bounding_box.Max.X, bounding_box.Min.Y, bounding_box.Max.Z), mBBColour);
            vertex_buffer[3] = new VertexPositionColor(new Vector3(bounding_box.Min.X, bounding_box.Min.Y, bounding_box.Max.Z), mBBColour);
            vertex_buffer[4] = new VertexPositionColor(new Vector3(bounding_box.Min.X, bounding_box.Max.Y, bounding_box.Min.Z), mBBColour);
            vertex_buffer[5] = new VertexPositionColor(new Vector3(bounding_box.Max.X, bounding_box.Max.Y, bounding_box.Min.Z), mBBColour);
            vertex_buffer[6] = new VertexPositionColor(new Vector3(bounding_box.Max.X, bounding_box.Max.Y, bounding_box.Max.Z), mBBColour);
            vertex_buffer[7] = new VertexPositionColor(new Vector3(bounding_box.Min.X, bounding_box.Max.Y, bounding_box.Max.Z), mBBColour);

            // Each pair of indices is one of the 12 edges: entries 0 to 15 trace the lower ring
            // 0-1-2-3-0 and the upper ring 4-5-6-7-4, and entries 16 to 23 join each lower corner
            // to the one above it.
            index_buffer[0] = 0;
            index_buffer[1] = 1;
            index_buffer[2] = 1;
            index_buffer[3] = 2;
            index_buffer[4] = 2;
            index_buffer[5] = 3;
            index_buffer[6] = 3;
            index_buffer[7] = 0;
            index_buffer[8] = 4;
            index_buffer[9] = 5;
            index_buffer[10] = 5;
            index_buffer[11] = 6;
            index_buffer[12] = 6;
            index_buffer[13] = 7;
            index_buffer[14] = 7;
            index_buffer[15] = 4;
            index_buffer[16] = 0;
            index_buffer[17] = 4;
            index_buffer[18] = 1;
            index_buffer[19] = 5;
            index_buffer[20] = 2;
            index_buffer[21] = 6;
            index_buffer[22] = 3;
            index_buffer[23] = 7;

            mBBVertexBufferList.Add(vertex_buffer);
            mBBIndexBufferList.Add(index_buffer);
        }

        /// <summary>
        /// Draws everything queued since the last call in this fixed order, then clears every
        /// queue, so each queued shape appears for one call only and must be queued again each
        /// frame.
        /// </summary>
        public void DebugDraw()
        {
            SubmitLinesToGPU();
            Submit2DLinesToGPU();
            SubmitBoundingSpheresToGPU();
            SubmitBoundingBoxesToGPU();
            SubmitLineListToGPU();
            Submit3DTriangleListToGPU();
            FlushBuffers();
        }

        public void SubmitLinesToGPU()
        {
        }

        /// <summary>
        /// Draws the caller-supplied triangle list with depth testing off, so it shows over other
        /// geometry. The world matrix scales by 0.05, rotates about X, then Y, then Z by TLRot
        /// degrees, then translates by TLTrans; in XNA's row-vector order the scale acts on the
        /// vertices first.
        /// </summary>
        public void Submit3DTriangleListToGPU()
        {
            if (mBasicEffect != null && numTLVertices != 0 && numTLPrim != 0)
            {
                Renderer renderer = Renderer.Instance;

                renderer.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                // Set up for the graphics/mesh data

                Vector3 OriginalDiffuse = mBasicEffect.DiffuseColor;
                // White diffuse leaves vertex colours unchanged; the previous diffuse is put back
                // after drawing.
                mBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                mBasicEffect.VertexColorEnabled = true;

                mBasicEffect.View = renderer.ViewMatrix;
                mBasicEffect.Projection = renderer.ProjectionMatrix;
                mBasicEffect.World =
                    Matrix.CreateScale(0.05f) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(TLRot.X)) *
                    Matrix.CreateRotationY(MathHelper.ToRadians(TLRot.Y)) *
                    Matrix.CreateRotationZ(MathHelper.ToRadians(TLRot.Z)) *
                    Matrix.CreateTranslation(TLTrans);

                for (int i = 0; i < mBasicEffect.CurrentTechnique.Passes.Count; ++i)
                {
                    EffectPass pass = mBasicEffect.CurrentTechnique.Passes[i];
                    pass.Apply();
                    // numTLPrim counts triangles, so TLIndices needs at least 3 × numTLPrim
                    // entries, each below numTLVertices.
                    renderer.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                        TLPointList,                                               // vertexData
                        0,                                                        // vertexOffset
                        numTLVertices,                                                     // numVertices
                        TLIndices,                                                 // indexData
                        0,                                                        // indexOffset
                        numTLPrim);                                        // primitiveCount

                }

                mBasicEffect.DiffuseColor = OriginalDiffuse;

                // Turn off wireframe rendering 
                renderer.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

                // Restores default depth testing for whatever draws next.
                renderer.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        /// <summary>
        /// Draws each queued 2D line as a 1×1 texture of its colour stretched into a rotated
        /// rectangle. Example: from (0,0) to (10,0) with thickness 2 gives length 10, angle 0,
        /// centre (5,0), and a sprite scaled to 10 by 2 about that centre.
        /// </summary>
        public void Submit2DLinesToGPU()
        {
            Renderer renderer = Renderer.Instance;
            SpriteBatch spriteBatch = renderer.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            List<Texture2D> lineTextures = new List<Texture2D>();

            for (int i = 0; i < lv2LineStartList.Count; i++)
            {
                float length = Vector2.Distance(lv2LineStartList[i], lv2LineEndList[i]);
                float radRot = (float)Math.Atan2(lv2LineEndList[i].Y - lv2LineStartList[i].Y,
                                                 lv2LineEndList[i].X - lv2LineStartList[i].X);
                // A fresh one-pixel texture per line; the list keeps them so they can be disposed
                // once the batch ends.
                Texture2D lineTexture = new Texture2D(Renderer.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);

                Color[] lineTextureColor = new Color[1];
                lineTextureColor[0] = lcLineColorList[i];
                lineTexture.SetData<Color>(lineTextureColor);
                lineTextures.Add(lineTexture);

                // The origin (0.5, 0.5) is the texel's centre, so the sprite is placed, rotated
                // and scaled about the line's midpoint; scale X stretches it to the line length
                // and scale Y to the thickness.
                spriteBatch.Draw(lineTexture,
                                 lv2LineStartList[i] + 0.5f * (lv2LineEndList[i] - lv2LineStartList[i]),
                                 null,
                                 lcLineColorList[i],
                                 radRot,
                                 new Vector2(0.5f, 0.5f),
                                 new Vector2(length, lfLineThickList[i]),
                                 SpriteEffects.None,
                                 lfLayerList[i]);
            }

            // With BackToFront sorting SpriteBatch draws only at End, so the textures are disposed
            // after it, not inside the loop.
            spriteBatch.End();
            foreach (Texture2D lineTexture in lineTextures)
                lineTexture.Dispose();
        }

        /// <summary>
        /// Each sphere's three circles are unit-sized, so the world matrix scales them by the
        /// radius and moves them to the centre.
        /// </summary>
        public void SubmitBoundingSpheresToGPU()
        {
            if (mBasicEffect != null && mBSVertexBufferList != null)
            {
                Renderer renderer = Renderer.Instance;


                mBasicEffect.Projection = renderer.ProjectionMatrix;
                mBasicEffect.View = renderer.ViewMatrix;

                mBasicEffect.DiffuseColor = mBSColour.ToVector3();

                for (int i = 0; i < mBSVertexBufferList.Count; i++)
                {
                    renderer.GraphicsDevice.SetVertexBuffer(mBSVertexBufferList[i]);
                    // Recovers the resolution from the buffer: 93 vertices gives 93 / 3 − 1 = 30,
                    // so each strip draws 30 segments from 31 vertices, starting at vertices 0, 31
                    // and 62.
                    int sphereResolution = mBSVertexBufferList[i].VertexCount / 3 - 1;
                    mBasicEffect.World = Matrix.CreateScale(mBoundingSphereList[i].Radius) * Matrix.CreateTranslation(mBoundingSphereList[i].Center);


                    for (int j = 0; j < mBasicEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        EffectPass pass = mBasicEffect.CurrentTechnique.Passes[j];
                        pass.Apply();
                        renderer.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                        renderer.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                        renderer.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
                    }

                }
            }
        }

        /// <summary>
        /// Draws each queued segment with an identity world matrix, so its endpoints are taken as
        /// world positions; lighting is off so vertex colours show directly.
        /// </summary>
        public void SubmitLineListToGPU()
        {
            if (mBasicEffect != null && mLineVertexBufferList != null && mLineIndexBufferList != null)
            {
                Renderer renderer = Renderer.Instance;

                mBasicEffect.LightingEnabled = false;
                mBasicEffect.VertexColorEnabled = true;

                mBasicEffect.World = Matrix.Identity;
                mBasicEffect.View = renderer.ViewMatrix;
                mBasicEffect.Projection = renderer.ProjectionMatrix;

                for (int i = 0; i < mLineVertexBufferList.Count; i++)
                {
                    for (int j = 0; j < mBasicEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        EffectPass pass = mBasicEffect.CurrentTechnique.Passes[j];
                        pass.Apply();

                        renderer.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.LineList,                                      // primitiveType
                            mLineVertexBufferList[i],                                         // vertexData
                            0,                                                           // vertexOffset
                            mLineVertexBufferList[i].Length,                                        // numVertices
                            mLineIndexBufferList[i],                                         // indexData
                            0,                                                           // indexOffset
                            mLineIndexBufferList[i].Length / 2);                                 // primitiveCount

                    }
                }
            }
        }

        /// <summary>
        /// Draws each box as line segments between its 8 corners, with an identity world matrix, so
        /// the corners are used as given.
        /// </summary>
        public void SubmitBoundingBoxesToGPU()
        {
            if (mBasicEffect != null && mBBVertexBufferList != null && mBBIndexBufferList != null)
            {
                Renderer renderer = Renderer.Instance;

                mBasicEffect.LightingEnabled = false;
                mBasicEffect.VertexColorEnabled = true;

                mBasicEffect.World = Matrix.Identity;
                mBasicEffect.View = renderer.ViewMatrix;
                mBasicEffect.Projection = renderer.ProjectionMatrix;

                for (int i = 0; i < mBBVertexBufferList.Count; i++)
                {
                    for (int j = 0; j < mBasicEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        EffectPass pass = mBasicEffect.CurrentTechnique.Passes[j];
                        pass.Apply();

                        // 24 indices / 2 gives 12 line primitives per box.
                        renderer.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.LineList,                                      // primitiveType
                            mBBVertexBufferList[i],                                         // vertexData
                            0,                                                           // vertexOffset
                            mBBVertexBufferList[i].Length,                                        // numVertices
                            mBBIndexBufferList[i],                                         // indexData
                            0,                                                           // indexOffset
                            mBBIndexBufferList[i].Length / 2);                                 // primitiveCount

                    }
                }
            }
        }

        /// <summary>
        /// Empties every queue after DebugDraw; sphere buffers hold GPU resources and are disposed
        /// before their list is cleared. The null checks let it run before Init without throwing.
        /// </summary>
        public void FlushBuffers()
        {
            if (mBBVertexBufferList != null)
            {
                mBBVertexBufferList.Clear();
            }

            if (mBBIndexBufferList != null)
            {
                mBBIndexBufferList.Clear();
            }

            if (mBSVertexBufferList != null)
            {
                foreach (VertexBuffer sphere_buffer in mBSVertexBufferList)
                    sphere_buffer.Dispose();
                mBSVertexBufferList.Clear();
            }

            if (mBoundingSphereList != null)
            {
                mBoundingSphereList.Clear();
            }

            if (lv2LineStartList != null)
            {
                lv2LineStartList.Clear();
            }

            if (lv2LineEndList != null)
            {
                lv2LineEndList.Clear();
            }

            if (lcLineColorList != null)
            {
                lcLineColorList.Clear();
            }

            if (lfLineThickList != null)
            {
                lfLineThickList.Clear();
            }

            if (lfLayerList != null)
            {
                lfLayerList.Clear();
            }

            if (mLineIndexBufferList != null)
            {
                mLineIndexBufferList.Clear();
            }

            if (mLineVertexBufferList != null)
            {
                mLineVertexBufferList.Clear();
            }

            // The triangle-list arrays are dropped rather than cleared, so the caller must supply
            // them and the counts again before the next draw.
            if (TLIndices != null)
            {
                TLIndices = null;
            }

            if (TLPointList != null)
            {
                TLPointList = null;
            }

            numTLPrim = 0;
            numTLVertices = 0;
        }

        /// <summary>
        /// Computes an axis-aligned box over every vertex of every mesh part. With transformed
        /// true, each position goes through its mesh's absolute bone transform and then
        /// world_matrix; with false, raw positions from the vertex data are used and the transform
        /// is ignored. If the model has no vertices the box stays inverted, with Min at
        /// float.MaxValue and Max at float.MinValue.
        /// </summary>
        public BoundingBox CreateModelBB(ref Model model, ref Matrix world_matrix, bool transformed)
        {
            BoundingBox bb = new BoundingBox();
            Matrix[] TransformationMats = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(TransformationMats);
            Matrix m_fullTransformation;
            // Starting from the extremes makes the first vertex set both bounds.
            Vector3 max = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
            Vector3 min = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh modelMesh;
                modelMesh = model.Meshes[i];
                // Bone transform first, then world, in XNA's row-vector order.
                m_fullTransformation = TransformationMats[modelMesh.ParentBone.Index] * world_matrix;
                for (int j = 0; j < modelMesh.MeshParts.Count; j++)
                {
                    ModelMeshPart modelMeshPart = modelMesh.MeshParts[j];
                    int stride = modelMeshPart.VertexBuffer.VertexDeclaration.VertexStride;
                    int totalVertices = modelMeshPart.NumVertices;
                    byte[] pBufferData = new byte[stride * totalVertices];
                    // Copies this part's vertices as raw bytes, starting VertexOffset vertices
                    // into the shared buffer.
                    modelMeshPart.VertexBuffer.GetData(modelMeshPart.VertexOffset * stride, pBufferData, 0, pBufferData.Length);
                    int idx = 0;
                    while (idx < pBufferData.Length)
                    {
                        // Reads the first three floats of each vertex, at byte offsets 0, 4 and 8,
                        // as its position, and stride then steps to the next vertex. Example: a
                        // stride of 32 reads positions at bytes 0, 32, 64 and so on.
                        float qx = BitConverter.ToSingle(pBufferData, idx);
                        float qy = BitConverter.ToSingle(pBufferData, idx + 4);
                        float qz = BitConverter.ToSingle(pBufferData, idx + 8);
                        Vector3 qPos = new Vector3(qx, qy, qz);
                        Vector3 transformedPos = Vector3.Transform(qPos, m_fullTransformation);

                        if (transformed == true)
                        {
                            // Finding out the Highest point(Max)
                            if (transformedPos.X < min.X)
                                min.X = transformedPos.X;
                            if (transformedPos.X > max.X)
                                max.X = transformedPos.X;
                            if (transformedPos.Y < min.Y)
                                min.Y = transformedPos.Y;
                            if (transformedPos.Y > max.Y)
                                max.Y = transformedPos.Y;
                            if (transformedPos.Z < min.Z)
                                min.Z = transformedPos.Z;
                            if (transformedPos.Z > max.Z)
                                max.Z = transformedPos.Z;
                        }
                        else
                        {
                            // Finding out the Highest point(Max)
                            if (qx < min.X)
                                min.X = qx;
                            if (qx > max.X)
                                max.X = qx;
                            if (qy < min.Y)
                                min.Y = qy;
                            if (qy > max.Y)
                                max.Y = qy;
                            if (qz < min.Z)
                                min.Z = qz;
                            if (qz > max.Z)
                                max.Z = qz;
                        }

                        idx += stride;
                    }
                }
            }

            bb.Min = min;
            bb.Max = max;
            return bb;
        }
    }

    #endregion
}
