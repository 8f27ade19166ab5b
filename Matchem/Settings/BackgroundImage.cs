/*
 * Per-channel tuning constants for colour cycling: a cycle time plus low and high limits for red,
 * green and blue.
 */
using Microsoft.Xna.Framework;

namespace Matchem.Settings
{
    public class BackgroundImage
    {
        public static readonly int CycleTimeRed = 3400;
        public static readonly int CycleTimeGreen = 4600;
        public static readonly int CycleTimeBlue = 6800;

        public static readonly float LowLimitRed = 0.2f;
        public static readonly float LowLimitGreen = 0.1f;
        public static readonly float LowLimitBlue = 0.2f;

        public static readonly float HighLimitRed = 1.2f;
        public static readonly float HighLimitGreen = 1.0f;
        public static readonly float HighLimitBlue = 0.7f;

        /// <summary>
        /// Each range is high minus low; for red, 1.2 - 0.2 gives 1.0.
        /// </summary>
        public static readonly float RangeRed = HighLimitRed - LowLimitRed;
        public static readonly float RangeGreen = HighLimitGreen - LowLimitGreen;
        public static readonly float RangeBlue = HighLimitBlue - LowLimitBlue;

    }
}
