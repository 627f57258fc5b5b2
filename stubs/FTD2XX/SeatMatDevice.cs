// Stand-in seat mat for the sensor hub: the seat-mat client with its pressure mat, as VisuPress's
// DeviceSetInfo_SeatMat accepts them - sensor type 20 (VisuPressSensorType.SeatMat), sub type 0,
// hardware version "0v1", model 0 (SeatMatVariants.Size370x370), 16 x 16 cells. The client writes
// its records as "/REC/SM_<yyyyMMddHHmmss>_<patient GUID, 32 digits>.bin"; otherwise it answers
// like an insole client (SensorHubDevice).
namespace FTD2XX_NET.Simulation
{
    /// <summary>
    /// The pressure mat of a seat-mat client.
    /// </summary>
    public class SeatMatSensor : InsoleSensor
    {
        public const ushort SEATMAT_SENSOR_TYPE = 20, SEATMAT_CELL_COUNT = 256;

        public SeatMatSensor(string serialNumber, ushort model = 0) : base(serialNumber, SEATMAT_CELL_COUNT, 0)
        {
            Properties.SetUInt16(0, SEATMAT_SENSOR_TYPE);
            Properties.SetString(2, "0v1");           // product version
            Properties.SetString(3, "0v1");           // hardware version
            Properties.SetUInt16(4, model);
            Properties.SetUInt32(17, 370 * 370);      // surface area in mm²
        }
    }

    /// <summary>
    /// A seat-mat client on the hub's wireless side.
    /// </summary>
    public class SeatMatClient : InsoleClient
    {
        public SeatMatClient(ushort address, string serialNumber) : base(address, serialNumber)
        {
            Properties.SetString(2, "SeatMat");
            RecordFilePrefix = "SM_";
            Properties.KeepAsFactorySettings();
        }
    }
}
