using System;
using System.Linq;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Tara (calibration) of the mats: the load a mat carries when it is tared is taken off its
    /// values afterwards.
    /// </summary>
    public static class SeatMatTara
    {
        /// <summary>A calibration is valid for a year.</summary>
        public static readonly TimeSpan CALIBRATION_VALIDITY = TimeSpan.FromDays(365);

        /// <summary>
        /// A mat counts as calibrated when it has tara values and any of them is set.
        /// </summary>
        public static bool IsCalibrated(float[] taraValues)
        {
            return taraValues != null && taraValues.Length > 0 && taraValues.Any(v => v != 0);
        }

        public static bool IsCalibrationOutdated(DateTime lastCalibrationUtc, DateTime nowUtc)
        {
            return nowUtc - lastCalibrationUtc > CALIBRATION_VALIDITY;
        }

        /// <summary>
        /// The tara the tara dialog asked for: the current frame of the mat (negative cells carry
        /// no load), or zeros to reset it; null on cancel or without a frame.
        /// </summary>
        public static float[] NewTara(TaraAssistentResult result, float[] currentFrame)
        {
            if (result == TaraAssistentResult.Cancel || currentFrame == null)
                return null;
            if (result == TaraAssistentResult.Reset)
                return new float[currentFrame.Length];
            return currentFrame.Select(v => Math.Max(0f, v)).ToArray();
        }
    }
}
