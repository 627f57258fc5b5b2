/*
 * Declares starting live streaming or a flash-storage record with IMU data, with the request
 * parameter optional.
 */
namespace FtdiCommunication.MatrixSensor
{
    using System.Threading.Tasks;
    using FtdiCommunication.MatrixSensor.IMU;

    public interface IIMUDataOperations
    {
        Task<bool> StartStreamDataWithIMUData(string pnpDeviceId, ushort deviceAddr, IMUDataRequest imuDataRequest = null);
        Task<bool> StartRecord2FlashstorageWithIMUData(string pnpDeviceId, ushort devAddr, string recFileheader, IMUDataRequest imuDataRequest = null);
        IMUDataRequest IMUDataRequestForStreaming { get; set; }
    }
}
