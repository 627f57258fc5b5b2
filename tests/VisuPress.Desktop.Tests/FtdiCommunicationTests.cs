using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The FTDI link (012) against the simulated sensor hub of stubs/FTD2XX: hub at address 0,
    /// insole client at address 1.
    /// </summary>
    public class FtdiCommunicationTests : IDisposable
    {
        /// <summary>Nothing in the program derives from the abstract manager yet; this is the smallest one.</summary>
        private sealed class HubConnectionManager : ConnectionManagerFtdiBase
        {
            public HubConnectionManager(MatrixDeviceSetInfo deviceSet) : base(2, deviceSet)
            {
                Communication = new HubCommunication(this);
            }

            public event NotifyNewLiveData LiveData
            {
                add { OnNewLiveData += value; }
                remove { OnNewLiveData -= value; }
            }
        }

        private sealed class HubCommunication : CommunicationBase
        {
            public HubCommunication(ConnectionManagerFtdiBase manager) : base(manager) { }
        }

        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly SensorHubDevice m_hub = new SensorHubDevice("TTH00042");
        private readonly InsoleClient m_client = new InsoleClient(1, "C-0001");
        private readonly HubConnectionManager m_manager = new HubConnectionManager(new MatrixDeviceSetInfo(2));

        public FtdiCommunicationTests()
        {
            UsbBus.UnplugAll();
            UsbBus.Plug(m_hub);
        }

        public void Dispose()
        {
            m_manager.DisposeCurrentUSBMaster();
            UsbBus.Unplug(m_hub);
            m_hub.Dispose();
        }

        private string Pnp { get { return m_manager.CurrentUSBMasterInfo.PnPDeviceId; } }

        private async Task OpenHubAsync()
        {
            FTDI_USBDeviceInfo hub = m_manager.GetFTDIUSBDevices("sensor hub").Single();
            Assert.True(await m_manager.SetCurrentUSBMaster(hub));
            Assert.Equal(0, await m_manager.HandleMasterHandshake(CancellationToken.None));
        }

        /// <summary>Connects the client on the hub and waits until the host reports its handshake state.</summary>
        private async Task<bool> ConnectClientAsync(DeviceType awaitedType, HandshakeState awaitedState = HandshakeState.FoundCompatibleDevice)
        {
            var done = new TaskCompletionSource<bool>();
            m_manager.OnNewHandshakeState += (s, id, type, state) =>
            {
                if (id == 0 && type == awaitedType && state == awaitedState)
                    done.TrySetResult(true);
                return Task.FromResult(true);
            };
            m_hub.ConnectClient(m_client);
            return await Task.WhenAny(done.Task, Task.Delay(Wait)) == done.Task;
        }

        private static string Text(byte[] value)
        {
            return TransferData.ByteArrayToString(value, true, false);
        }

        [Fact]
        public async Task FindsHubOpensItAndRunsMasterHandshake()
        {
            var states = new List<HandshakeState>();
            FTDI_USBDeviceInfo hub = m_manager.GetFTDIUSBDevices("Sensor Hub").Single();
            Assert.Equal("COM7", hub.ComPort);
            Assert.Empty(m_manager.GetFTDIUSBDevices("camera"));

            Assert.True(await m_manager.SetCurrentUSBMaster(hub));
            int nConnected = await m_manager.HandleMasterHandshake(CancellationToken.None,
                (s, id, type, state) => { states.Add(state); return Task.FromResult(true); });

            Assert.Equal(0, nConnected);
            Assert.Equal(HandshakeState.FoundCompatibleDevice, Assert.Single(states));
            Assert.Equal((ushort)16, m_manager.PnpDevInfo.HwDev.HwDevType);
            Assert.Equal("TTH00042", Text(m_manager.MasterPropertyDictionary[BaseConstants.PROP_DEVICE_SERIALNUMBER]));
            // The hub now reports client connections to the host.
            Assert.Equal(new ushort[] { CommunicationBase.EVT_CLIENTCONNECTED, CommunicationBase.EVT_CLIENTDISCONNECTED },
                (await m_manager.Communication.GetEvents(Pnp, 0, EGetEventsFilter.GET_SUBSCRIBED_EVENTS)).OrderBy(e => e));
        }

        [Fact]
        public async Task ConnectingClientIsHandshakedWithItsSensor()
        {
            m_hub.PlugSensor(m_client, new InsoleSensor("S-L-0001", 240));
            await OpenHubAsync();

            Assert.True(await ConnectClientAsync(DeviceType.Sensor));

            CommunicationBase com = m_manager.Communication;
            Assert.True(com.ReadyClients[0] && com.CompatibleClients[0]);
            Assert.True(com.ReadySensors[0] && com.CompatibleSensors[0]);
            Assert.Equal("S-L-0001", com.FoundSensorSerials[0]);
            Assert.Equal("4.2.0", Text(com.ClientPropertyDictionaries[0][BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC]));
            Assert.True(com.AreHandshakeEventsSubscribed(1));
            MatrixDeviceSetInfo.MatrixSensorData sensorData = m_manager.CurrentConnectedDeviceSet.GetSensorDataByIndex(0);
            Assert.Equal((ushort)240, sensorData.MatrixSize);
            Assert.Equal("C-0001", sensorData.DeviceSerialNumber);
            Assert.Equal((sbyte)-48, m_manager.GetRSSI(0));
        }

        [Fact]
        public async Task ClientWithoutFirmwareVersionIsNotCompatible()
        {
            m_client.Properties.Remove(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
            var info = new TaskCompletionSource<bool>();
            m_manager.OnHandshakeInfo += (s, type, master, clientKey, sensorKey, connected, compatible) =>
            {
                if (type == DeviceType.Client)
                    info.TrySetResult(compatible);
                return Task.FromResult(true);
            };
            await OpenHubAsync();

            m_hub.ConnectClient(m_client);

            Assert.True(await Task.WhenAny(info.Task, Task.Delay(Wait)) == info.Task);
            Assert.False(info.Task.Result);
            Assert.True(m_manager.Communication.FoundClients[0]);
            Assert.False(m_manager.Communication.ReadyClients[0]);
        }

        [Fact]
        public async Task ReadsDevicePropertyOfClient()
        {
            await OpenHubAsync();
            Assert.True(await ConnectClientAsync(DeviceType.Client));

            byte[] value = await m_manager.Communication.GetDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_SERIALNUMBER);

            Assert.Equal("C-0001", Text(value));
        }

        [Fact]
        public async Task ListsFilesAndDirectoriesOfAPath()
        {
            m_client.Files["/REC/R0001.rec"] = new byte[10];
            m_client.Files["/REC/R0002.rec"] = new byte[20];
            m_client.Files["/REC/2024/R0003.rec"] = new byte[30];
            m_client.Files["/LOG/boot.txt"] = new byte[5];
            await OpenHubAsync();
            Assert.True(await ConnectClientAsync(DeviceType.Client));
            CommunicationBase com = m_manager.Communication;

            Assert.True(await com.UpdateFileListInfo(Pnp, 1, "/REC"));

            Assert.Equal(2, await com.GetNumberOfFiles(Pnp, 1, "/REC"));
            Assert.Equal("R0002.rec", await com.GetFilenameByIndex(Pnp, 1, "/REC", 1));
            Assert.Equal(1, await com.GetNumberOfDirectories(Pnp, 1, "/REC"));
            Assert.Equal("2024", await com.GetDirectoryNameByIndex(Pnp, 1, "/REC", 0));
            // Only the listed path can be asked for.
            Assert.Equal(-1, await com.GetNumberOfFiles(Pnp, 1, "/LOG"));
        }

        [Fact]
        public async Task DownloadsFileInChunksAndDeletesIt()
        {
            byte[] content = Enumerable.Range(0, 130).Select(i => (byte)(i * 7)).ToArray();
            m_client.Files["/REC/R0001.rec"] = content;
            await OpenHubAsync();
            Assert.True(await ConnectClientAsync(DeviceType.Client));
            CommunicationBase com = m_manager.Communication;

            uint size = await com.BeginFileDownload(Pnp, 1, "/REC/R0001.rec");
            var received = new List<byte>();
            while (received.Count < size)
                received.AddRange(await com.GetFileTransferData(Pnp, 1, (uint)received.Count, 48));
            Assert.True(await com.DeleteFile(Pnp, 1, "/REC/R0001.rec"));
            Assert.True(await com.EndFileDownload(Pnp, 1));

            Assert.Equal(130u, size);
            Assert.Equal(content, received.ToArray());
            Assert.False(m_client.Files.ContainsKey("/REC/R0001.rec"));
            Assert.Equal(0u, await com.BeginFileDownload(Pnp, 1, "/REC/R0001.rec"));
        }

        [Fact]
        public async Task StreamsLiveFramesUntilStopped()
        {
            var sensor = new InsoleSensor("S-L-0001", 4);
            sensor.CellValues[2] = 812;
            m_hub.PlugSensor(m_client, sensor);
            var frames = new List<byte[]>();
            var ended = new TaskCompletionSource<bool>();
            m_manager.LiveData += (s, idx, buffer) => { lock (frames) { frames.Add(buffer); } return Task.FromResult(true); };
            m_manager.OnEndStreamLiveData += (s, idx, ok) => { ended.TrySetResult(ok); return Task.FromResult(true); };
            await OpenHubAsync();
            Assert.True(await ConnectClientAsync(DeviceType.Sensor));

            Assert.True(await m_manager.Communication.StartStreamData(Pnp, 1));
            SpinWait.SpinUntil(() => { lock (frames) { return frames.Count >= 3; } }, Wait);
            Assert.True(m_manager.IsReading(0));
            Assert.True(await m_manager.Communication.StopStreamData(Pnp, 1));

            Assert.True(await Task.WhenAny(ended.Task, Task.Delay(Wait)) == ended.Task);
            Assert.False(m_manager.IsReading(0));
            byte[] first;
            lock (frames) { first = frames[0]; }
            Assert.Equal(812, BitConverter.ToUInt16(first, 4));
        }

        [Fact]
        public async Task RequestToClientOutOfRangeTimesOut()
        {
            await OpenHubAsync();
            Assert.True(await ConnectClientAsync(DeviceType.Client));
            m_client.InRange = false;
            CommunicationBase.TIMEOUTS[CommunicationBase.CMD_GETDEVICEPROPERTY] = 300;
            try
            {
                Stopwatch watch = Stopwatch.StartNew();

                byte[] value = await m_manager.Communication.GetDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_SERIALNUMBER);

                Assert.Null(value);
                Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
            }
            finally
            {
                CommunicationBase.TIMEOUTS.Remove(CommunicationBase.CMD_GETDEVICEPROPERTY);
            }
        }

        [Fact]
        public async Task ReplyWithBadChecksumIsRefused()
        {
            await OpenHubAsync();
            CommunicationBase.TIMEOUTS[CommunicationBase.CMD_GETDEVICEPROPERTY] = 300;
            try
            {
                m_hub.CorruptNextReply = true;

                byte[] refused = await m_manager.Communication.GetDeviceProperty(Pnp, 0, BaseConstants.PROP_DEVICE_HWVERSION);
                byte[] next = await m_manager.Communication.GetDeviceProperty(Pnp, 0, BaseConstants.PROP_DEVICE_HWVERSION);

                Assert.Null(refused);
                Assert.Equal("v2", Text(next));
            }
            finally
            {
                CommunicationBase.TIMEOUTS.Remove(CommunicationBase.CMD_GETDEVICEPROPERTY);
            }
        }
    }
}
