/*
 * Adds IMU streaming, flash-record starts with IMU data, the streaming IMU request and the API
 * version to the base WiFi and communication interfaces.
 */
namespace FtdiCommunication.MatrixSensor
{
    using FtdiCommunication.MatrixSensor.IMU;
    using System;
    using System.Threading.Tasks;

    internal interface IMatrixWifiCommunication : IWifiCommunicationBase, ICommunicationBase
    {
        IMUDataRequest IMUDataRequestForStreaming { get; set; }
        Version APIVersion { get; }
        Task<bool> StartRecord2FlashstorageWithIMUData(string pnpDeviceId, ushort devAddr, string recFileheader, IMUDataRequest imuDataRequest = null);
        /// <summary>
        /// Unlike the record call, the request parameter here has no default value.
        /// </summary>
        Task<bool> StartStreamDataWithIMUData(string pnpDeviceId, ushort deviceAddr, IMUDataRequest imuDataRequest);
    }
}
