using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib.FXSystem
{
    //Settings class controls the appearance and animation of a particle system.
    public class FXSettings
    {
        // Maximum number of particles that can be displayed at one time.
        public int MaxParticles = 100;

        // How long these particles will last.
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        // If greater than zero, some particles will last a shorter time than others.
        public float DurationRandomness = 0;

        // Controls how much particles are influenced by the velocity of the object
        // which created them.
        public float EmitterVelocitySensitivity = 1;

        // Range of values controlling how fast particles move.
        public float MinHorizontalVelocity = 0;
        /// <summary>
        /// With both horizontal defaults at zero, particles get no sideways speed unless these are
        /// raised.
        /// </summary>
        public float MaxHorizontalVelocity = 0;

        // Range of values controlling how fast particles drift upward or downward.
        public float MinVerticalVelocity = 0;
        /// <summary>
        /// Nothing here checks that a minimum stays at or below its maximum.
        /// </summary>
        public float MaxVerticalVelocity = 0;
        
        // Constant acceleration to apply to particles (e.g. to make them fall downward).
        public Vector3 Gravity = Vector3.Zero;

        // If greater than 1, causes the particle velocity to increase over their lifetime.
        // If set to a value between 0 and 1, they will slow down over their lifetime instead.
        public float EndVelocity = 1;

        // Range of values controlling the particle color tint. Values for individual
        // particles are randomized from within this range.
        public Color MinColor = Color.Gray;
        public Color MaxColor = Color.White;

        // Range of values controlling how fast the particles rotate. Again, values for
        // individual particles are randomized from within this range.
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        // Range of values controlling how big the particles are when they are first created.
        public float MinStartSize = 100;
        /// <summary>
        /// Equal minimum and maximum defaults give every particle the same size of 100 from start
        /// to end.
        /// </summary>
        public float MaxStartSize = 100;

        // Range of values controlling how big particles are when they are removed.
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        // These settings affect how the particle system is drawn.
		public Blend SourceBlend = Blend.SourceAlpha;
        /// <summary>
        /// Together with SourceAlpha this is ordinary alpha blending: a particle pixel with alpha
        /// 0.25 contributes 25 percent of its color over 75 percent of what is behind it.
        /// </summary>
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
