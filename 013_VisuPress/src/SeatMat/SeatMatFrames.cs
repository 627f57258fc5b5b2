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

    /// <summary>
    /// Frames of a record laid out for playing: one value line per stream over the common time
    /// keys of the record.
    /// </summary>
    public static class SeatMatRecordFrames
    {
        /// <summary>
        /// Index of the last time key not later than the given time; -1 before the first one.
        /// </summary>
        public static int FrameIndexAt(TimeSpan[] timeKeys, TimeSpan time)
        {
            if (timeKeys == null)
                return -1;
            int idx = Array.BinarySearch(timeKeys, time);
            return idx >= 0 ? idx : ~idx - 1;
        }

        /// <summary>
        /// The frames of each stream in the order of the time keys; a stream that has no frame at
        /// a time key shows its last frame before it (null before its first one).
        /// </summary>
        public static float[][][] FrameLines(SortedDictionary<TimeSpan, float[]>[] framesets, out TimeSpan[] timeKeys)
        {
            timeKeys = (framesets ?? new SortedDictionary<TimeSpan, float[]>[0]).Where(f => f != null).SelectMany(f => f.Keys).Distinct().OrderBy(t => t).ToArray();
            var lines = new float[framesets?.Length ?? 0][][];
            for (int s = 0; s < lines.Length; s++)
            {
                lines[s] = new float[timeKeys.Length][];
                float[] last = null;
                for (int i = 0; i < timeKeys.Length; i++)
                {
                    float[] frame;
                    if (framesets[s] != null && framesets[s].TryGetValue(timeKeys[i], out frame))
                        last = frame;
                    lines[s][i] = last;
                }
            }
            return lines;
        }

        /// <summary>
        /// Cell by cell the mean of the frames.
        /// </summary>
        public static float[] AverageFrame(float[][] frames)
        {
            int cells = frames.Max(f => f.Length);
            var sum = new float[cells];
            foreach (var frame in frames)
                for (int c = 0; c < frame.Length; c++)
                    sum[c] += frame[c];
            return sum.Select(v => v / frames.Length).ToArray();
        }

        /// <summary>
        /// Cell by cell the highest value of the frames.
        /// </summary>
        public static float[] MaximumFrame(float[][] frames)
        {
            int cells = frames.Max(f => f.Length);
            var max = Enumerable.Repeat(float.MinValue, cells).ToArray();
            foreach (var frame in frames)
                for (int c = 0; c < frame.Length; c++)
                    max[c] = Math.Max(max[c], frame[c]);
            return max;
        }
    }

    /// <summary>
    /// The order of the record lists.
    /// </summary>
    public static class SeatMatRecordOrder
    {
        /// <summary>
        /// Parent records newest first, each followed by its child records, newest first; a child
        /// whose parent is not in the list is left out.
        /// </summary>
        public static List<T> ParentsWithChildren<T>(IEnumerable<T> records, Func<T, string> id, Func<T, string> parentId, Func<T, bool> isChild, Func<T, DateTime> start)
        {
            var all = records.ToList();
            var result = new List<T>();
            foreach (var parent in all.Where(r => !isChild(r)).OrderByDescending(start))
            {
                result.Add(parent);
                result.AddRange(all.Where(r => isChild(r) && id(parent) != null && string.Equals(parentId(r), id(parent), StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(start));
            }
            return result;
        }
    }
}
