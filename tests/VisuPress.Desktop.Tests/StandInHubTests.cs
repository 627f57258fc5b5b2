using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Xunit;

// The test classes that plug devices into the stand-in's USB bus (a static list) must not run at
// the same time: one class's UnplugAll would take another's hub away.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisuPress.Desktop.Tests
{
    /// <summary>The device set type a manager is made for, as VisuPress's insole pair.</summary>
    public class InsolePair : MatrixDeviceSetInfo
    {
        public InsolePair() : base(2) { }
    }

    /// <summary>
    /// Tests against the stand-in sensor hub of stubs/FTD2XX: the hub plugged into the stand-in USB
    /// bus and a connection manager (012) for the device set type, the hub unplugged afterwards.
    /// </summary>
    public abstract class StandInHubTests<TDeviceSet> : IDisposable where TDeviceSet : MatrixDeviceSetInfo, new()
    {
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        protected readonly SensorHubDevice m_hub;
        protected readonly MatrixConnectionManager<TDeviceSet> m_manager = new MatrixConnectionManager<TDeviceSet>();

        protected StandInHubTests(string hubSerialNumber)
        {
            m_hub = new SensorHubDevice(hubSerialNumber);
            UsbBus.UnplugAll();
            UsbBus.Plug(m_hub);
        }

        public void Dispose()
        {
            m_manager.DisconnectSharedDevice();
            UsbBus.Unplug(m_hub);
            m_hub.Dispose();
        }

        protected IMatrixConnectionManager Manager { get { return m_manager; } }

        protected async Task<int> OpenHubAsync()
        {
            FTDI_USBDeviceInfo hub = Manager.Connection.Master.GetFTDIUSBDevices("sensor hub").Single();
            Assert.True(await Manager.Connection.Master.SetCurrentUSBMaster(hub));
            return await Manager.Connection.Master.HandleMasterHandshake(CancellationToken.None);
        }

        /// <summary>
        /// Switches the clients on (one without a sensor gets an insole of 4 cells), opens the hub
        /// and runs the handshakes.
        /// </summary>
        protected async Task<bool> ConnectAsync(params InsoleClient[] clients)
        {
            foreach (InsoleClient client in clients)
            {
                if (client.Sensor == null)
                    m_hub.PlugSensor(client, new InsoleSensor("S-" + client.Address, 4, (ushort)(client.Address - 1)));
                m_hub.ConnectClient(client);
            }
            await OpenHubAsync();
            return await Manager.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None);
        }

        protected static async Task<T> Within<T>(Task<T> task)
        {
            Assert.True(await Task.WhenAny(task, Task.Delay(Wait)) == task, "timed out");
            return task.Result;
        }

        /// <summary>Records on the connected devices for a while and stops.</summary>
        protected async Task<DeviceFileInfo> RecordAsync(Guid patient, string description)
        {
            Assert.Equal(0, await Manager.Record.StartRemoteRecord(patient, null, description));
            await Task.Delay(100);
            Assert.True(await Manager.Record.StopRemoteRecord());
            return Manager.Record.CurrentRecordDeviceFile;
        }

        /// <summary>
        /// A record of the connected devices downloaded in a later session (a manager that did not
        /// start it) without choosing it, as the page's download does: the record the page finds
        /// through currentRecordOfClients, in this session and in the later one.
        /// </summary>
        protected async Task<DeviceFileInfo> RecordOfAnEarlierSessionIsDownloadedAsync(Func<IMatrixConnectionManager, Task<DeviceFileInfo>> currentRecordOfClients)
        {
            Guid patient = Guid.NewGuid();
            DeviceFileInfo recorded = await RecordAsync(patient, "earlier");
            Assert.Same(recorded, await currentRecordOfClients(Manager));

            m_manager.DisconnectSharedDevice();
            var later = new MatrixConnectionManager<TDeviceSet>();
            try
            {
                Assert.True(await later.Connection.Master.SetCurrentUSBMaster(later.Connection.Master.GetFTDIUSBDevices("sensor hub").Single()));
                await later.Connection.Master.HandleMasterHandshake(CancellationToken.None);
                Assert.True(await later.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None));
                DeviceFileInfo record = await currentRecordOfClients(later);
                Assert.Equal(recorded.FilePathDevice, record.FilePathDevice);
                Assert.Equal(patient.ToString(), record.MasterDataId);

                var finished = new TaskCompletionSource<bool>();
                Assert.True(await later.Record.DownloadRecordData(record, (idx, pressure, imu, ok, sensorInfo, recordInfo, tara) =>
                    Task.FromResult(finished.TrySetResult(ok && pressure.Count > 0))));
                Assert.True(await Within(finished.Task));
                return record;
            }
            finally
            {
                later.DisconnectSharedDevice();
            }
        }

        /// <summary>Downloads a record: whether it ended successfully, its frames and its record info.</summary>
        protected async Task<(bool Ok, SortedDictionary<DateTime, float[]> Frames, Dictionary<string, string> Info)> DownloadAsync(DeviceFileInfo file, NotifyProgressFileTransferData progress = null)
        {
            var finished = new TaskCompletionSource<bool>();
            SortedDictionary<DateTime, float[]> frames = null;
            Dictionary<string, string> info = null;
            Assert.True(await Manager.Record.DownloadRecordData(file, (idx, pressure, imu, ok, sensorInfo, recordInfo, tara) =>
            {
                frames = pressure;
                info = recordInfo;
                return Task.FromResult(finished.TrySetResult(ok));
            }, progress ?? ((s, idx, name, percent) => Task.CompletedTask)));
            return (await Within(finished.Task), frames, info);
        }
    }
}
