using System;
using System.Collections.Generic;
using System.Linq;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The automatic colour scale of the page: from the frames that are shown.
    /// </summary>
    public static class SeatMatScale
    {
        /// <summary>
        /// The highest cell value of the frames, rounded up to whole units; the minimum when no
        /// cell is above it.
        /// </summary>
        public static float AutoMaximum(float[][] frames, float minimum)
        {
            float max = AllValues(frames).DefaultIfEmpty(minimum).Max();
            return max > minimum ? (float)Math.Ceiling(max) : minimum;
        }

        /// <summary>
        /// The lowest cell value of the frames that is not negative (negative cells carry no
        /// pressure), rounded down to whole units; 0 without values.
        /// </summary>
        public static float AutoMinimum(float[][] frames)
        {
            return (float)Math.Floor(AllValues(frames).Where(v => v >= 0).DefaultIfEmpty(0).Min());
        }

        private static IEnumerable<float> AllValues(float[][] frames)
        {
            return (frames ?? new float[0][]).Where(f => f != null).SelectMany(f => f);
        }
    }
}
