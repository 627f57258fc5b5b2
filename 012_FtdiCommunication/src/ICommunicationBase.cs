using System.Collections.Generic;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor;

namespace FtdiCommunication
{
    /// <summary>
    /// The command set of the serial interface, served by CommunicationBase.
    /// </summary>
    public interface ICommunicationBase : IFileOperations
    {
        Task<byte[]> GetDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetDeviceProperties(string pnpDeviceId, ushort devAddr);
        Task<byte[]> GetSensorProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetSensorProperties(string pnpDeviceId, ushort devAddr, bool compatibleClientsOnly = true);
        Task<ushort[]> SubscribeEvents(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToSubscribe);
        Task<ushort[]> UnsubscribeEvents(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToUnsubscribe);
        Task<bool> StartStreamData(string pnpDeviceId, ushort devAddr);
        Task<bool> StopStreamData(string pnpDeviceId, ushort devAddr, bool fireAndForget = false);
    }

    /// <summary>
    /// Marks a communication whose clients are reached over the hub's wireless link.
    /// </summary>
    public interface IWifiCommunicationBase
    {
        /// <summary>The USB hub every wireless client is reached through.</summary>
        int MASTERID { get; }
    }
}
