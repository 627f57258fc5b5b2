/*
 * Declares storage for per-index sensor frame sets in two forms, raw frames keyed by DateTime and
 * frames keyed by TimeSpan, with SortedDictionary keeping each set in time order.
 */
using System;
using System.Collections.Generic;

namespace MeasuringComponents
{
    public interface ISensorValuesFrames
    {
        DateTime TimeStamp { get; }
        UInt32 StreamCount { get; }

        bool SetCompleteRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorDataFound);
        SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int sensorFramesetIndex);

        bool SetCompleteFrames(int sensorFramesetIndex, SortedDictionary<TimeSpan, float[]> sensorValuesFramesetRaw);
        SortedDictionary<TimeSpan, float[]> GetCompleteFrames(int sensorFramesetIndex);
    }
}
