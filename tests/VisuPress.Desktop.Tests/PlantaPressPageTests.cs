using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using VisuPress.FileListInfo;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The WPF-free part of the PlantaPress measurement page's record download (013): the page
    /// lists an insole's records from the device's FileList.info, reads each name as a
    /// PlantaPressDeviceFile (start and patient),
    /// and downloads the record through the connection manager (012) against the stand-in hub of
    /// stubs/FTD2XX. The page itself (and PlantaPressDataRecord, on 006's WPF record model) needs
    /// PresentationCore, which Mono lacks; PlantaPressDeviceFile.cs is compiled in here.
    /// </summary>
    public class PlantaPressPageTests : StandInHubTests<InsolePair>
    {
        private readonly InsoleClient m_client = new InsoleClient(1, "C-0101");

        public PlantaPressPageTests() : base("TTH00043")
        {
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
            Assert.True(await ConnectAsync(m_client));
            Guid patient = Guid.NewGuid();
            DateTime before = DateTime.UtcNow.AddSeconds(-2);
            await RecordAsync(patient, "walk");

            string folder = Manager.Record.RecordsFolderOnDevice;

            // The page's record list (UpdateAndReadFileListInfoAsync): the device updates the
            // folder's FileList.info (and tells so by OnFileListInfoUpdated, which goes through
            // the WPF dispatcher); the page reads it with FileListCsvParser and takes the .bin
            // rows, with their record info, as device files.
            Assert.True(Manager.Files.IsFileListInfoSupported);
            Assert.True(await Manager.Files.UpdateFileListInfo(1, folder));
            byte[] fileList = await Manager.Files.DownloadFile(1, folder + "FileList.info");
            Assert.Equal(FileListCsvParser.SupportedFormatVersion, FileListCsvParser.ReadHeader(fileList).FormatVersion);
            FileEntry row = Assert.Single(FileListCsvParser.Parse(fileList), entry => entry.Type == "fil" && entry.Name.EndsWith(".bin"));
            Assert.Equal(patient.ToString(), row.RecordInfo["PatientId"]);
            Assert.True(Guid.TryParse(row.RecordInfo["RecordGuid"], out _));
            var record = new PlantaPressDeviceFile(folder + row.Name, null, 0);
            Assert.True(record.IsInitialized);
            Assert.Equal(patient.ToString(), record.MasterDataId);
            Assert.InRange(record.TimestampUTC, before, DateTime.UtcNow.AddSeconds(2));

            // The download hands the page the frames and the record info it reads the scan
            // frequencies from (TryGetScanFrequencies).
            var download = await DownloadAsync(record);

            Assert.True(download.Ok);
            Assert.NotEmpty(download.Frames);
            Assert.All(download.Frames.Values, f => Assert.Equal(4, f.Length));
            Assert.True(int.Parse(download.Info["UsedScanFrequency"]) > 0);
            Assert.Equal(patient.ToString(), download.Info["PatientId"]);
        }

        [Fact]
        public async Task RecordOfAnEarlierSessionIsDownloadedWithoutChoosingIt()
        {
            Assert.True(await ConnectAsync(m_client));
            Assert.IsType<PlantaPressDeviceFile>(await RecordOfAnEarlierSessionIsDownloadedAsync(PlantaPressDeviceFile.CurrentRecordOfClientsAsync));
        }
    }
}
