using System;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPress.CoreTypes;

namespace VisuPress
{
    /// <summary>
    /// A seat mat measurement: the frames of the mat streams with the seat-mat device set info.
    /// </summary>
    public class SeatMatDataRecord : MatrixSensorDataRecordBase
    {
        #region CTOR
        /// <summary>
        /// An empty record, as the record readers create it before they fill it.
        /// </summary>
        public SeatMatDataRecord() : base()
        {
            m_VisuPressSensorType = VisuPressSensorType.SeatMat;
            ResetVersion(BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES);
            DeviceSetInfo = new DeviceSetInfo_SeatMat();
        }

        public SeatMatDataRecord(int nStreamCount, Guid ownerGuid, string accountNumber, float minNmScale, float maxNmScale, DeviceSetInfo_SeatMat deviceSetInfo)
            : base((uint)nStreamCount, ownerGuid, minNmScale, maxNmScale, deviceSetInfo)
        {
            m_VisuPressSensorType = VisuPressSensorType.SeatMat;
            ResetVersion(BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES);
            AccountNumber = accountNumber;
        }
        #endregion
    }
}
