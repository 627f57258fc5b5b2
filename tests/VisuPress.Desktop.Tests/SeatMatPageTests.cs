using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.SeatMat;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The WPF-free part of the seat-mat measurement page (013): the mat's records read as
    /// SeatMatDeviceFile and downloaded through the connection manager (012) from the seat mat of
    /// the stand-in hub (stubs/FTD2XX) and its automatic scale (SeatMatScale.cs). The page itself
    /// needs PresentationCore, which Mono lacks; both 013 files are compiled in here.
    /// </summary>
    public class SeatMatPageTests : StandInHubTests<SeatMatPageTests.OneSeatMat>
    {
        public class OneSeatMat : MatrixDeviceSetInfo
        {
            public OneSeatMat() : base(1) { }
        }

        private readonly SeatMatClient m_client = new SeatMatClient(1, "SM-0001");

        public SeatMatPageTests() : base("TTH00044")
        {
        }

        [Fact]
        public async Task RecordOfTheMatIsListedParsedAndDownloaded()
        {
            m_hub.PlugSensor(m_client, new SeatMatSensor("MAT-1"));
            Assert.True(await ConnectAsync(m_client));
            Assert.Equal(20, Manager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(0).SensorTypeId);
            Guid patient = Guid.NewGuid();
            await RecordAsync(patient, "sitting");

            // The page's listing without the list file (Measurement.DeviceFiles.cs): the count, then
            // each file's path; the .bin entries with the seat-mat prefix as SeatMatDeviceFile,
            // each one's record info read by its listed path.
            string folder = Manager.Record.RecordsFolderOnDevice;
            var paths = new List<string>();
            for (int i = await Manager.Files.GetNumberOfFiles(1, folder) - 1; i >= 0; i--)
                paths.Add(await Manager.Files.GetFilenameByIndex(1, folder, i));
            SeatMatDeviceFile record = Assert.Single(paths.Where(path => path.EndsWith(".bin") && Path.GetFileName(path).StartsWith("SM_"))
                .Select(path => new SeatMatDeviceFile(path, null, 0)).Where(file => file.IsInitialized));
            Assert.Equal(patient.ToString(), record.MasterDataId);
            Assert.Equal(patient.ToString(), (await Manager.Record.GetRecordInfo(0, record.FilePathDevice))["PatientId"]);

            var download = await DownloadAsync(record);

            Assert.True(download.Ok);
            Assert.NotEmpty(download.Frames);
            Assert.All(download.Frames.Values, f => Assert.Equal(SeatMatSensor.SEATMAT_CELL_COUNT, f.Length));
        }

        [Fact]
        public async Task RecordOfAnEarlierSessionIsDownloadedWithoutChoosingIt()
        {
            m_hub.PlugSensor(m_client, new SeatMatSensor("MAT-1"));
            Assert.True(await ConnectAsync(m_client));
            Assert.IsType<SeatMatDeviceFile>(await RecordOfAnEarlierSessionIsDownloadedAsync(SeatMatDeviceFile.CurrentRecordOfClientsAsync));
        }

        [Fact]
        public void AutoScaleFollowsTheShownFrames()
        {
            float[][] frames = { new[] { -3f, 2.4f, 0f }, null, new[] { 17.2f, 5f } };

            Assert.Equal(18f, SeatMatScale.AutoMaximum(frames, 0f));
            Assert.Equal(0f, SeatMatScale.AutoMinimum(frames));
            Assert.Equal(30f, SeatMatScale.AutoMaximum(new[] { new[] { 1f } }, 30f));
        }
    }
}
