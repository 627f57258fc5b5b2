using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using VisuPress.SeatMat;
using Xunit;

// The test classes that plug devices into the stand-in's USB bus (a static list) must not run at
// the same time: one class's UnplugAll would take another's hub away.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The WPF-free part of the seat-mat measurement page (013): the mat's records read as
    /// SeatMatDeviceFile and downloaded through the connection manager (012) from the seat mat of
    /// the stand-in hub (stubs/FTD2XX), its automatic scale (SeatMatScale.cs) and the order of its
    /// record list (006's RecordInfo). The page itself needs PresentationCore, which Mono lacks; both
    /// 013 files are compiled in here.
    /// </summary>
    public class SeatMatPageTests : IDisposable
    {
        public class OneSeatMat : MatrixDeviceSetInfo
        {
            public OneSeatMat() : base(1) { }
        }

        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly SensorHubDevice m_hub = new SensorHubDevice("TTH00044");
        private readonly SeatMatClient m_client = new SeatMatClient(1, "SM-0001");
        private readonly MatrixConnectionManager<OneSeatMat> m_manager = new MatrixConnectionManager<OneSeatMat>();

        public SeatMatPageTests()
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

        [Fact]
        public void RecordNameGivesStartAndMasterData()
        {
            Guid patient = Guid.NewGuid();
            var file = new SeatMatDeviceFile("/REC/SM_20240229061502_" + patient.ToString("N") + ".bin", null, 0);

            Assert.True(file.IsInitialized);
            Assert.Equal(new DateTime(2024, 2, 29, 6, 15, 2, DateTimeKind.Utc), file.TimestampUTC);
            // The page enables the download when this contains the active master data's id text.
            Assert.Equal(patient.ToString(), file.MasterDataId);
            Assert.False(new SeatMatDeviceFile("/REC/SM_20240229061502.info", null, 0).IsInitialized);
        }

        [Fact]
        public async Task RecordOfTheMatIsListedParsedAndDownloaded()
        {
            m_hub.PlugSensor(m_client, new SeatMatSensor("MAT-1"));
            m_hub.ConnectClient(m_client);
            FTDI_USBDeviceInfo hub = Manager.Connection.Master.GetFTDIUSBDevices("sensor hub").Single();
            Assert.True(await Manager.Connection.Master.SetCurrentUSBMaster(hub));
            await Manager.Connection.Master.HandleMasterHandshake(CancellationToken.None);
            Assert.True(await Manager.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None));
            Assert.Equal(20, Manager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(0).SensorTypeId);

            Guid patient = Guid.NewGuid();
            Assert.Equal(0, await Manager.Record.StartRemoteRecord(patient, null, "sitting"));
            await Task.Delay(100);
            Assert.True(await Manager.Record.StopRemoteRecord());

            // The page lists the .bin entries with the seat-mat prefix as SeatMatDeviceFile.
            string folder = Manager.Record.RecordsFolderOnDevice;
            Assert.True(await Manager.Files.UpdateFileListInfo(1, folder));
            int count = await Manager.Files.GetNumberOfFiles(1, folder);
            var records = new List<SeatMatDeviceFile>();
            for (int i = 0; i < count; i++)
            {
                string name = await Manager.Files.GetFilenameByIndex(1, folder, i);
                if (name.StartsWith("SM_") && name.EndsWith(SeatMatDeviceFile.RECORD_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    records.Add(new SeatMatDeviceFile(folder + name, null, 0));
            }
            SeatMatDeviceFile record = Assert.Single(records);
            Assert.True(record.IsInitialized);
            Assert.Equal(patient.ToString(), record.MasterDataId);

            var finished = new TaskCompletionSource<bool>();
            SortedDictionary<DateTime, float[]> frames = null;
            Assert.True(await Manager.Record.DownloadRecordData(record, (idx, pressure, imu, ok, sensorInfo, recordInfo, tara) =>
            {
                frames = pressure;
                return Task.FromResult(finished.TrySetResult(ok));
            }, (s, idx, name, percent) => Task.CompletedTask));

            Assert.True(await Task.WhenAny(finished.Task, Task.Delay(Wait)) == finished.Task, "timed out");
            Assert.True(await finished.Task);
            Assert.NotEmpty(frames);
            Assert.All(frames.Values, f => Assert.Equal(SeatMatSensor.SEATMAT_CELL_COUNT, f.Length));
        }

        [Fact]
        public void AutoScaleFollowsTheShownFrames()
        {
            float[][] frames = { new[] { -3f, 2.4f, 0f }, null, new[] { 17.2f, 5f } };

            Assert.Equal(18f, SeatMatScale.AutoMaximum(frames, 0f));
            Assert.Equal(0f, SeatMatScale.AutoMinimum(frames));
            Assert.Equal(30f, SeatMatScale.AutoMaximum(new[] { new[] { 1f } }, 30f));
        }

        [Fact]
        public void RecordListShowsParentsNewestFirstEachWithItsChildren()
        {
            Func<string, string, string, RecordInfo> record = (id, parentId, start) => new RecordInfo() { Id = id, ParentRecordId = parentId, RecordStart = start };
            var records = new List<RecordInfo>()
            {
                record("a", "", "2024-01-01T00:00:00Z"),
                record("b", "", "2024-03-01T00:00:00Z"),
                record("a1", "a", "2024-01-02T00:00:00Z"),
                record("x1", "x", "2024-05-01T00:00:00Z"),
                record("a2", "A", "2024-01-03T00:00:00Z")
            };

            // the record selection of both measurement pages
            var ordered = RecordInfo.SortParentsWithChildren(records);

            Assert.Equal(new[] { "b", "a", "a2", "a1" }, ordered.Select(r => r.Id));
        }
    }
}
