using System;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.IMU;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// The command set of the matrix sensor clients behind the hub: the serial interface of
    /// CommunicationBase, with stream and record starts that ask for IMU values.
    /// </summary>
    internal class MatrixCommunication : CommunicationBase, IMatrixWifiCommunication, IIMUDataOperations
    {
        public MatrixCommunication(ConnectionManagerFtdiBase connectionManager) : base(connectionManager)
        {
        }

        public IMUDataRequest IMUDataRequestForStreaming { get; set; }

        /// <summary>Arms the cancellation again after a cancelled connection process.</summary>
        internal void RenewCancellation()
        {
            if (CancelOperationTokenSource.IsCancellationRequested)
                CancelOperationTokenSource = new CancellationTokenSource();
        }

        public Version APIVersion { get { return new Version(PROTOCOLVERSION_MAJOR, PROTOCOLVERSION_MINOR); } }

        /// <summary>The IMU request travels as its bit mask (1 byte) with the stream start.</summary>
        public async Task<bool> StartStreamDataWithIMUData(string pnpDeviceId, ushort deviceAddr, IMUDataRequest imuDataRequest = null)
        {
            if (imuDataRequest == null)
                return await StartStreamData(pnpDeviceId, deviceAddr);
            return await TransactStatusAsync(pnpDeviceId, deviceAddr, CMD_STARTSTREAMDATA, new byte[] { imuDataRequest.GetAsBitMaskByte() });
        }

        /// <summary>The IMU request is one more pair of the record file header.</summary>
        public async Task<bool> StartRecord2FlashstorageWithIMUData(string pnpDeviceId, ushort devAddr, string recFileheader, IMUDataRequest imuDataRequest = null)
        {
            if (imuDataRequest != null)
                recFileheader += ";IMUDataRequest;" + imuDataRequest.GetAsBitMaskByte().ToString();
            return await StartRecord2Flashstorage(pnpDeviceId, devAddr, recFileheader);
        }
    }
}
