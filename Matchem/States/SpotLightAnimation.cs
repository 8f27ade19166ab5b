/*
 * Gives each spotlight a smooth, randomly wandering position through a single shared instance
 * created by Create. For each SpotLight value it builds an X curve and a Y curve with 16 random
 * keys in [0,1) at times 0 to 15, smoothed by computed tangents, which swing back and forth after
 * the last key. GetSpotlightPosition evaluates both curves at a time in seconds and multiplies the
 * result component-wise by moveRange. Curve values (0.25, 0.5) with range (800, 600) give (200,
 * 300).
 */
using System;
using Microsoft.Xna.Framework;

using Matchem.Logic;

namespace Matchem.States
{
    internal sealed class SpotLightAnimation
    {
        public static SpotLightAnimation Instance;

        internal static void Create()
        {
            Instance = new SpotLightAnimation(16);
        }

        private Curve[,] Spots = new Curve[(int)SpotLight.Count, 2]; // [GAME,MENU][X,Y]

        private SpotLightAnimation(int numControlPoint)
        {
            // The Random is not given a seed, so each run produces different paths.
            Random random = new Random();

            for (int i = 0; i < (int)SpotLight.Count; ++i)
            {
                Spots[i, 0]			 = new Curve();
                Spots[i, 1]			 = new Curve();
                Spots[i, 0].PostLoop = CurveLoopType.Oscillate;
                Spots[i, 1].PostLoop = CurveLoopType.Oscillate;

                for (int s = 0; s < numControlPoint; ++s)
                {
                    Spots[i, 0].Keys.Add(new CurveKey(s, (float)random.NextDouble()));
                    Spots[i, 1].Keys.Add(new CurveKey(s, (float)random.NextDouble()));
                }

                Spots[i, 0].ComputeTangents(CurveTangent.Smooth);
                Spots[i, 1].ComputeTangents(CurveTangent.Smooth);
            }
        }

        public void GetSpotlightPosition(SpotLight light, float totalElapsedGameSeconds, ref Vector2 moveRange, out Vector2 position)
        {
            Vector2 relativePosition	= Vector2.Zero;
            relativePosition.X				= Spots[(int)light, 0].Evaluate(totalElapsedGameSeconds);
            relativePosition.Y				= Spots[(int)light, 1].Evaluate(totalElapsedGameSeconds);
            Vector2.Multiply(ref relativePosition, ref moveRange, out position);
        }
    }
}
