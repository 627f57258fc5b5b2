/*
 * Declares per-frameset IMU frame storage, addressed by an integer frameset index, in two forms:
 * raw frames keyed by DateTime and frames keyed by TimeSpan, each with a bool-returning setter and
 * a matching getter.
 */
namespace FtdiCommunication.MatrixSensor.IMU
{
    using System;
    using System.Collections.Generic;
    public interface IIMUValuesFrames
    {
        DateTime TimeStamp { get; }
        uint StreamCount { get; }
        #region IMU Data Results
        IMUDataRequest GetIMUDataRequest(int imuFramesetIndex);
        int GetIMURawDataByteLength(int imuFramesetIndex);

        bool SetCompleteIMURawFrames(int imuFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorDataFound);
        SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int imuFramesetIndex);

        bool SetCompleteIMUFrames(int imuFramesetIndex, SortedDictionary<TimeSpan, MatrixIMUData> imuValuesFramesetRaw);
        SortedDictionary<TimeSpan, MatrixIMUData> GetCompleteIMUFrames(int imuFramesetIndex);

        byte[] IMUDataRequestBitMaskByte { get; set; }
        #endregion
    }
}
