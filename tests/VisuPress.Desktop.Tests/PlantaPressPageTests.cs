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

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The WPF-free part of the PlantaPress measurement page's record download (013): the page
    /// lists an insole's records, reads each name as a PlantaPressDeviceFile (start and patient),
    /// and downloads the record through the connection manager (012) against the stand-in hub of
    /// stubs/FTD2XX. The page itself (and PlantaPressDataRecord, on 006's WPF record model) needs
    /// PresentationCore, which Mono lacks; PlantaPressDeviceFile.cs is compiled in here.
    /// </summary>
    public class PlantaPressPageTests : IDisposable
    {
        public class InsolePair : MatrixDeviceSetInfo
        {
            public InsolePair() : base(2) { }
        }

        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly SensorHubDevice m_hub = new SensorHubDevice("TTH00043");
        private readonly InsoleClient m_client = new InsoleClient(1, "C-0101");
        private readonly MatrixConnectionManager<InsolePair> m_manager = new MatrixConnectionManager<InsolePair>();

        public PlantaPressPageTests()
        {
            UsbBus.UnplugAll();
            UsbBus.Plug(m_hub);
        }

        public void Dispose()
        {
            m_manager.DisconnectSharedDevice();
            UsbBus.Unplug(m_hub);
            m_hub.Dispose();
        }

        private IMatrixConnectionManager Manager { get { return m_manager; } }

        private async Task ConnectAsync()
        {
            m_hub.PlugSensor(m_client, new InsoleSensor("S-1", 4, 0));
            m_hub.ConnectClient(m_client);
            FTDI_USBDeviceInfo hub = Manager.Connection.Master.GetFTDIUSBDevices("sensor hub").Single();
            Assert.True(await Manager.Connection.Master.SetCurrentUSBMaster(hub));
            await Manager.Connection.Master.HandleMasterHandshake(CancellationToken.None);
            Assert.True(await Manager.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None));
        }

        [Fact]
        public void RecordNameGivesStartAndPatient()
        {
            Guid patient = Guid.NewGuid();
            var file = new PlantaPressDeviceFile("/REC/PP_20240131235959_" + patient.ToString("N") + ".bin", null, 0);

            Assert.True(file.IsInitialized);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 59, DateTimeKind.Utc), file.TimestampUTC);
            Assert.Equal(patient.ToString(), file.MasterDataId);
            Assert.Equal(MeasuringComponents.RecordInfo.CreateRecordFilename(file.TimestampUTC.ToLocalTime()), file.FileNameLocal);
            Assert.False(new PlantaPressDeviceFile("/REC/R0001.rec", null, 0).IsInitialized);
        }

        [Fact]
        public async Task RecordOfTheDeviceIsListedParsedAndDownloaded()
        {
            await ConnectAsync();
            Guid patient = Guid.NewGuid();
            DateTime before = DateTime.UtcNow.AddSeconds(-2);
            Assert.Equal(0, await Manager.Record.StartRemoteRecord(patient, null, "walk"));
            await Task.Delay(100);
            Assert.True(await Manager.Record.StopRemoteRecord());

            // The page's record list: the .bin entries of the records folder as device files.
            string folder = Manager.Record.RecordsFolderOnDevice;
            Assert.True(await Manager.Files.UpdateFileListInfo(1, folder));
            int count = await Manager.Files.GetNumberOfFiles(1, folder);
            var records = new List<PlantaPressDeviceFile>();
            for (int i = 0; i < count; i++)
            {
                string name = await Manager.Files.GetFilenameByIndex(1, folder, i);
                if (name.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
                    records.Add(new PlantaPressDeviceFile(folder + name, null, 0));
            }
            PlantaPressDeviceFile record = Assert.Single(records);
            Assert.True(record.IsInitialized);
            Assert.Equal(patient.ToString(), record.MasterDataId);
            Assert.InRange(record.TimestampUTC, before, DateTime.UtcNow.AddSeconds(2));

            // The download hands the page the frames and the record info it reads the scan
            // frequencies from (TryGetScanFrequencies).
            var finished = new TaskCompletionSource<bool>();
            SortedDictionary<DateTime, float[]> frames = null;
            Dictionary<string, string> info = null;
            Assert.True(await Manager.Record.DownloadRecordData(record, (idx, pressure, imu, ok, sensorInfo, recordInfo, tara) =>
            {
                frames = pressure;
                info = recordInfo;
                return Task.FromResult(finished.TrySetResult(ok));
            }, (s, idx, name, percent) => Task.CompletedTask));

            Assert.True(await Task.WhenAny(finished.Task, Task.Delay(Wait)) == finished.Task, "timed out");
            Assert.True(await finished.Task);
            Assert.NotEmpty(frames);
            Assert.All(frames.Values, f => Assert.Equal(4, f.Length));
            Assert.True(int.Parse(info["UsedScanFrequency"]) > 0);
            Assert.Equal(patient.ToString(), info["PatientId"]);
        }
    }
}
