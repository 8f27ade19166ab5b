/*
 * Keeps a camera's position, target and rotation, and lazily builds the view, projection and
 * view-projection matrices and a view frustum, each cached behind its own dirty flag. The
 * constructor picks either a perspective or an orthographic projection. Pan and Forward move the
 * position and target together. Spin and Zoom orbit the position around the target, using
 * accumulated yaw and pitch angles applied to an unrotated position. Any builder that runs marks
 * the view-projection matrix stale, so the frustum and combined matrix follow on their next read.
 */
#region using statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace GameplayLib
{
    enum ProjectionType
    {
        Perspective,
        Ortho
    }

    public class Camera
    {
        public Vector3 Position; // Camera's current position
        public Vector3 TargetPosition;  // Camera's current target position
        public float FarPlane { get; private set; }  // farplane for perspective & ortho cameras
        public float NearPlane { get; private set; } // nearplane for perspective & ortho cameras
        public float FOV { get; private set; } // Camera's Field of View for projection - perspective
                                                  // matrix only
        public float AspectRatio { get; private set; }
        public float Width;
        public float Height;

        /// <summary>
        /// Totals in degrees. Spin and Zoom rebuild Rotation from these totals, so rotation is
        /// absolute rather than built up step by step.
        /// </summary>
        private float sumXrot = 0f;
        private float sumYrot = 0f;
        /// <summary>
        /// Position before the orbit rotation. Pan and Forward shift it along with Position, so
        /// later Spin or Zoom orbit from the moved point.
        /// </summary>
        private Vector3 nonRotPos;
        private Vector3 origPos;
        private Vector3 origTarPos;
        public float SumXRotation { get { return sumXrot; }}
        public float SumYRotation { get { return sumYrot; } }
        public Vector3 OriginalPosition { get { return origPos; } }
        public Vector3 OriginalTargetPosition { get { return origTarPos; } }


        private ProjectionType ProjectionType;
        public Quaternion Rotation { get { return rotation; } private set { rotation = value; } }

        private Quaternion rotation = Quaternion.Identity;
        private bool mViewMatrixDirty = true;
        private Matrix mViewMatrix;
        /// <summary>
        /// Only true has an effect; assigning false is ignored, and the flags are cleared only by
        /// the builders.
        /// </summary>
        public bool ViewMatrixDirty { set { if ( value == true ) { mViewMatrixDirty = true; mViewProjectionMatrixDirty = true; mViewFrustumDirty = true; } } }
        public Matrix ViewMatrix { get { if ( mViewMatrixDirty ) BuildViewMatrix(); return mViewMatrix; } }
        private bool mProjectionMatrixDirty = true;
        private Matrix mProjectionMatrix;
        public Matrix ProjectionMatrix { get { if ( mProjectionMatrixDirty ) BuildProjectionMatrix(); return mProjectionMatrix; } }
        private bool mViewProjectionMatrixDirty = true;
        private Matrix mViewProjectionMatrix;
        public Matrix ViewProjectionMatrix { get { if ( mViewProjectionMatrixDirty ) BuildViewProjectionMatrix(); return mViewProjectionMatrix; } }
        private bool mViewFrustumDirty = true;
        /// <summary>
        /// One frustum object is reused; reading ViewFrustum only replaces its Matrix when stale.
        /// </summary>
        private BoundingFrustum mViewFrustum = new BoundingFrustum( Matrix.Identity );
        public BoundingFrustum ViewFrustum
        {
            get
            {
                if ( mViewFrustumDirty )
                {
                    // Reading ViewProjectionMatrix first rebuilds whichever of view and projection
                    // is stale.
                    mViewFrustum.Matrix = ViewProjectionMatrix;
                    mViewFrustumDirty = false;
                }
                return mViewFrustum;
            }
        }

        public Camera(ref Vector3 pos, float fov, 
            float width, float height, 
            float nearplane, float farplane )
        {
            ProjectionType = ProjectionType.Perspective;
            CommonInit( ref pos, nearplane, farplane );
            // For example, a width of 1280 and a height of 720 give about 1.78. Width and Height
            // themselves stay unset for a perspective camera.
            AspectRatio = width / height;
            // The caller passes degrees; the value is stored in radians for
            // CreatePerspectiveFieldOfView.
            FOV = MathHelper.ToRadians( fov );
        }

        public Camera( ref Vector3 pos, 
                       float width, float height, 
                       float nearplane, float farplane )
        {
            ProjectionType = ProjectionType.Ortho;
            CommonInit( ref pos, nearplane, farplane );
            // The orthographic volume runs from 0 to Width and from 0 to Height, so its origin
            // sits at one corner rather than the centre.
            Width = width;
            Height = height;
        }

        private void CommonInit(ref Vector3 pos, float nearplane, float farplane )
        {
            Position = pos;
            nonRotPos = pos;
            origPos = pos;
            // The target starts at the world origin, so Spin and Zoom orbit around it until Pan or
            // Forward moves it.
            TargetPosition = Vector3.Zero;
            origTarPos = Vector3.Zero;
            FarPlane = farplane;
            NearPlane = nearplane;
        }

        private void BuildViewMatrix()
        {
            // Up is rotated by Rotation, so the camera tilts with its orbit instead of keeping
            // world up.
            this.mViewMatrix = Matrix.CreateLookAt( Position, TargetPosition,
                Vector3.Transform( Vector3.Up, Rotation ) );
            mViewMatrixDirty = false;
            mViewProjectionMatrixDirty = true;
        }
        
        private void BuildProjectionMatrix()
        {
            if ( ProjectionType == ProjectionType.Perspective )
                Matrix.CreatePerspectiveFieldOfView( FOV, AspectRatio, NearPlane, FarPlane, out mProjectionMatrix );
            else // orthoCam
                Matrix.CreateOrthographicOffCenter( 0, Width,
                0, Height,
                NearPlane, FarPlane, out mProjectionMatrix );

            mProjectionMatrixDirty = false;
            mViewProjectionMatrixDirty = true;
        }

        private void BuildViewProjectionMatrix()
        {
            // Multiplies view by projection in that order, after refreshing any stale part.
            if ( mViewMatrixDirty ) BuildViewMatrix();
            if ( mProjectionMatrixDirty ) BuildProjectionMatrix();
            Matrix.Multiply( ref mViewMatrix, ref mProjectionMatrix, out mViewProjectionMatrix );
            mViewProjectionMatrixDirty = false;
        }

        public void Init(int beat_milli)
        {
            //nothing yet
        }

        public void Update(GameTime gametime)
        {
            //nothing yet
        }

        /// <summary>
        /// Supplied as float but probably should be ints as changing resolutions
        /// one shouldn't go from 1 -> 1.20, since the only resolutions aren't floats
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Pan(float dx, float dy)
        {
            // Right and Up are turned into the camera's current orientation, so panning follows
            // the screen axes; with no rotation, Pan(2, 0) moves everything 2 units along X.
            Vector3 changex = Vector3.Transform( Vector3.Right, Rotation ) * dx;
            Vector3 changey = Vector3.Transform( Vector3.Up, Rotation ) * dy;

            Position += changex;
            Position += changey;

            TargetPosition += changex;
            TargetPosition += changey;

            nonRotPos += changex;
            nonRotPos += changey;

            ViewMatrixDirty = true;
        }

        public void Forward(float dt)
        {
            // The forward vector is rotated like Pan's axes. Target and position move by the same
            // amount, so their distance stays the same.
            Vector3 position = Vector3.Transform( Vector3.Forward, Rotation ) * dt;
            Position += position;
            TargetPosition += position;
            nonRotPos += position;

            ViewMatrixDirty = true;
        }

        public void Spin(float dx, float dy)
        {
            // The offset from the target in the unrotated frame; it is rotated by the full
            // accumulated rotation and added back to the target.
            Vector3 current_point = nonRotPos - TargetPosition;

            // The sign of dy is flipped before it joins the pitch total; Spin(10, 5) twice gives a
            // yaw of 20 and a pitch of -10 degrees.
            sumYrot -= dy;
            sumXrot += dx;

            Quaternion rotate = Quaternion.CreateFromYawPitchRoll( MathHelper.ToRadians( sumXrot ), MathHelper.ToRadians( sumYrot ), 0f );
            Rotation = rotate;
            Position = Vector3.Transform( current_point, rotate ) + TargetPosition;
            BuildViewMatrix();
            // BuildViewMatrix leaves the frustum flag alone; this also marks the frustum stale and
            // marks the view stale again for the next read.
            ViewMatrixDirty = true;
        }

        /// <summary>
        /// Need to set view and projection matrices 'dirty' after changing
        /// </summary>
        /// <param name="fov_delta"></param>
        public void Zoom(float fov_delta)
        {
            // The clamp acts on the absolute Z value, not on the distance to the target: Z of 1
            // with a delta of -3 gives -2, then 0.01.
            nonRotPos.Z += fov_delta;
            if ( nonRotPos.Z <= 0)
                nonRotPos.Z = 0.01f;
            Vector3 current_point = nonRotPos - TargetPosition;

            Quaternion rotate = Quaternion.CreateFromYawPitchRoll( MathHelper.ToRadians( sumXrot ), MathHelper.ToRadians( sumYrot ), 0f );
            Rotation = rotate;
            Position = Vector3.Transform( current_point, rotate ) + TargetPosition;

            BuildViewMatrix();
            // The flags are set directly rather than through ViewMatrixDirty, so the view matrix
            // just built stays valid.
            mProjectionMatrixDirty = true;
            mViewProjectionMatrixDirty = true;
            mViewFrustumDirty = true;
        }

        public void resetCamera()
        {
            // Restores the state the constructor set up, including zero angle totals and no
            // rotation.
            Position = origPos;
            TargetPosition = origTarPos;
            nonRotPos = origPos;
            sumXrot = 0.0f;
            sumYrot = 0.0f;
            rotation = Quaternion.Identity;
            BuildViewMatrix();
            ViewMatrixDirty = true;
        }


        
    }
}
