/*
 * Spreads evenly spaced labels across a scale, returning each label's relative position from 0 to
 * 1 and the value at that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Helpers
{
    public static class ScaleLabelHelper
    {
        public static List<(double RelPosition, double ScaleValue)> GetScaleLabels(double min, double max, double width, double minLabelSpacing = 60, int maxLabels = 6)
        {
            // The count is clamped to between 3 and maxLabels, so labelCount - 1 is never zero.
            // For example, width 250 with spacing 60 gives 4 labels at 0, 1/3, 2/3 and 1, which is
            // 0, 30, 60 and 90 for a range of 0 to 90.
            int labelCount = Math.Max(3, Math.Min(maxLabels, (int)Math.Floor(width / minLabelSpacing)));
            var labels = new List<(double RelPosition, double ScaleValue)>();

            for (int i = 0; i < labelCount; i++)
            {
                double relPosition = (double)i / (labelCount - 1);
                double value = min + relPosition * (max - min);
                labels.Add((relPosition, value));
            }

            return labels;
        }
    }
}
