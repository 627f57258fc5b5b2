using System;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPress.CoreTypes;

namespace VisuPress
{
    /// <summary>
    /// A record of a PlantaPress insole set: one stream per insole of the set.
    /// </summary>
    public class PlantaPressDataRecord : MatrixSensorDataRecordBase
    {
        public PlantaPressDataRecord() : base()
        {
            m_VisuPressSensorType = VisuPressSensorType.PlantaPress;
        }

        public PlantaPressDataRecord(int streamCount, Guid ownerId, string accountNumber, float minNmScale, float maxNmScale, DeviceSetInfo_PlantaPress deviceSetInfo)
            : base((uint)streamCount, ownerId, minNmScale, maxNmScale, deviceSetInfo)
        {
            m_VisuPressSensorType = VisuPressSensorType.PlantaPress;
            AccountNumber = accountNumber;
        }
    }
}
