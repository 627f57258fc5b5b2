/*
 * Tests the WPF-free parts of the measuring components: ground-contact and swing detection on a
 * synthetic gait curve, frame pressure statistics with and without tara thresholds, the managed
 * bicubic interpolation, the CSV record parser, record info labels and ordering, and the binary
 * record converter. The gait tests share CreateGaitRecord. The converter tests share
 * CreateBinaryRecord and the BinaryRecord class, which implements the record interfaces over plain
 * arrays so written and read records can be compared stream by stream. Temporary files live in a
 * TempFolder or in the system temp folder, where they are deleted in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using MeasuringComponents.Pressure.GaitAnalysis;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Tests;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// Jobs of 006 MeasuringComponents that run without WPF. The sensor visualisation
    /// (SensorVisualizationBase, zone statistics per pixel, the native interpolation) and the record
    /// model (MatrixSensorDataRecordBase) need PresentationCore, which Mono lacks; they are only
    /// compile-checked.
    /// </summary>
    public class MeasuringComponentsTests
    {
        #region Gait analysis
        /// <summary>
        /// 10 s at 50 Hz: a 600 ms contact (half sine up to 101) every 2 s, starting at 400 ms.
        /// </summary>
        private static GaitAnalysisUngulaPressC CreateGaitRecord()
        {
            // 500 frames 20 ms apart cover 0 to 9980 ms. Phase is the position inside each 2 s
            // cycle, and only phases 400 to 980 ms add the half sine, which peaks at 101 at phase
            // 700; frame 35 lands there exactly.
            int frameCount = 500;
            TimeSpan[] timeKeys = new TimeSpan[frameCount];
            double[] pressures = new double[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                double ms = i * 20;
                double phase = ms % 2000;
                timeKeys[i] = TimeSpan.FromMilliseconds(ms);
                pressures[i] = 1.0;
                if (phase >= 400 && phase < 1000)
                {
                    pressures[i] += 100 * Math.Sin(Math.PI * (phase - 400) / 600);
                }
            }
            return new GaitAnalysisUngulaPressC(timeKeys, pressures);
        }

        [Fact]
        public void GaitAnalysis_FindsEveryGroundContact()
        {
            GaitAnalysisUngulaPressC analysis = CreateGaitRecord();
            GaitAnalysisFilterUngulaPressC filter = new GaitAnalysisFilterUngulaPressC();

            // With baseline 1 and peak 101 the derived threshold is 1 + 100 * 0.15 = 16; the
            // expected blocks match the sine windows at 400 to 1000 ms of each cycle.
            List<GaitAnalysisTimeBlock> contacts = analysis.AnalyseGroundContact(filter);

            Assert.Equal(new double[] { 400, 2400, 4400, 6400, 8400 }, contacts.Select(b => b.BlockStart.TotalMilliseconds));
            Assert.Equal(new double[] { 1000, 3000, 5000, 7000, 9000 }, contacts.Select(b => b.BlockEnd.TotalMilliseconds));
            // The threshold was derived from the pressure range: min + (max - min) * 0.15.
            Assert.Equal(16.0, filter.MinimumThreshold, 3);
        }

        [Fact]
        public void GaitAnalysis_SwingPhaseIsTheGapBetweenTheMiddleContacts()
        {
            // Five contacts leave four gaps; only the one from the second contact's end at 3000 ms
            // to the third contact's start at 4400 ms is expected.
            List<GaitAnalysisTimeBlock> swing = CreateGaitRecord().TaraSwingPhase(new GaitAnalysisFilterUngulaPressC());

            GaitAnalysisTimeBlock block = Assert.Single(swing);
            Assert.Equal(3000, block.BlockStart.TotalMilliseconds);
            Assert.Equal(4400, block.BlockEnd.TotalMilliseconds);
        }
        #endregion

        #region Frame statistics
        [Fact]
        public void FrameStatistic_CountsLoadedCellsAndSplitsFrontAndBack()
        {
            // Cells 3.. are the front part; 0 is no load.
            float[] values = { 0, 10, 20, 30, 0, 40 };

            // The expected PressureAreaMM2 of 396 equals 66 % of the 600 passed here, so the area
            // follows the truncated percentage; 4/6 of 600 would give 400.
            FrameStatistic stat = new FrameStatistic(values, null, 600u, null, 3);

            // Zero cells are left out: loaded cells 10, 20, 30 and 40 give min 10, max 40, average
            // 25 and total 100; cells 3 to 5 sum to 70 and cells 0 to 2 to 30; 4 loaded cells out
            // of 6 is 66.7 %, truncated to 66.
            Assert.Equal(10f, stat.MinPressure);
            Assert.Equal(40f, stat.MaxPressure);
            Assert.Equal(25f, stat.AvgPressure);
            Assert.Equal(100.0, stat.TtlPressure);
            Assert.Equal(70.0, stat.TtlFrontPressure);
            Assert.Equal(30.0, stat.TtlBackPressure);
            Assert.Equal(66, stat.PercPressureArea);
            Assert.Equal(396u, stat.PressureAreaMM2);
        }

        [Fact]
        public void FrameStatistic_WithThresholdsSubtractsTaraAndDropsDisabledCells()
        {
            float[] values = { 60, 80, 100, 120 };
            SensorThresholdParameters thresholds = new SensorThresholdParameters(4u);
            thresholds.SetTaraThresholds(new float[] { 10, 10, 10, 200 }, true);
            thresholds.TaraValuesOffset = 50;
            // Cell 1 is switched off by the multiplier mask.
            float[] mask = { 1, 0, 1, 1 };

            FrameStatistic stat = new FrameStatistic(values, thresholds, 400u, mask);
            // The flag is set after construction and before any statistic is read, and the
            // expected values are the ones with tara subtracted.
            stat.CalculateWithThresholds = true;

            // 60-10 = 50 and 100-10 = 90 remain; cell 3 is fully tared; 3 cells are left in the area.
            Assert.Equal(50f, stat.MinPressure);
            Assert.Equal(90f, stat.MaxPressure);
            // The total is 50 + 90 = 140; an area of 66 is 2 loaded cells out of the 3 the mask
            // leaves.
            Assert.Equal(140.0, stat.TtlPressure);
            Assert.Equal(66, stat.PercPressureArea);
        }
        #endregion

        #region Managed bicubic interpolation
        [Fact]
        public void BicubicInterpolation_KeepsCellValuesAndInterpolatesLinearRamps()
        {
            // 4 x 4 cells, column by column, value = 2x + 3y.
            float[] cells = new float[16];
            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    // Index x * 4 + y stores each column x contiguously; the output is read with
                    // the same layout, x * 7 + y.
                    cells[x * 4 + y] = 2 * x + 3 * y;
                }
            }
            float[] output = new float[7 * 7];
            int[] supportPositions = null;

            // supportPositions goes in as null and is filled by the call, as the later length
            // check shows; output is sized 7 x 7 to match the two 7 arguments.
            InternalSensorInterpolation.BicubicInterpolatePressureDataToSize2(cells, 4, 4, 0, 0, 0, 0, 1f, 1f, ref output, 7, 7, ref supportPositions);

            // Output x maps to cell x / 2 - 0.5: pixel 3 hits cell 1, pixel 4 lies half way to cell 2.
            Assert.Equal(2 * 1 + 3 * 2, output[3 * 7 + 5], 4);
            // Pixel 4 maps to cell 1.5 in both directions, and the linear ramp is reproduced
            // exactly: 2 * 1.5 + 3 * 1.5 = 7.5.
            Assert.Equal(2 * 1.5f + 3 * 1.5f, output[4 * 7 + 4], 4);
            // Support points are spread over the output: cell (1, 2) sits at pixel (2, 4).
            Assert.Equal(32, supportPositions.Length);
            // Two entries per cell, x then y, in the same column order as the cells: 16 cells give
            // 32 entries, and cell (1, 2) starts at (1 * 4 + 2) * 2 = 12.
            Assert.Equal(2, supportPositions[(1 * 4 + 2) * 2]);
            Assert.Equal(4, supportPositions[(1 * 4 + 2) * 2 + 1]);
        }
        #endregion

        #region CSV record parser
        // TimeStamp bytes: month, day, year - 2000, hour, minute, second, milliseconds (2 bytes).
        private const string CsvHeader = "SensorMatrix_XDim;2;SensorMatrix_YDim;2;TimeStamp;030E180A1E057B00";

        /// <summary>
        /// Statistics callback for ParseRecordData that ignores the tara, neutral and offset inputs
        /// and wraps only the values, so the expected statistics come from the scaled cells alone.
        /// </summary>
        private static FrameStatistic CalculateStatistic(float[] values, float[] tara, float[] neutral, float taraOffset)
        {
            return new FrameStatistic(values);
        }

        [Fact]
        public void CSVRecordParser_ReadsFramesOfAWrittenRecord()
        {
            // A unique name per run keeps runs from colliding; the parser is handed the file's
            // text, not its path.
            string path = Path.Combine(Path.GetTempPath(), "MeasuringComponentsTests_" + Guid.NewGuid().ToString("N") + ".csv");
            // Each row is a time value followed by 2 x 2 = 4 cells: 1000 and 21000 become keys of
            // 1 ms and 21 ms, and raw / 10 turns 10, 20, 30, 40 into 1, 2, 3, 4.
            File.WriteAllText(path, CsvHeader + "\r\n1000;10;20;30;40\r\n21000;0;0;50;0\r\n");
            try
            {
                CSVRecordParser parser = new CSVRecordParser(File.ReadAllText(path));

                SortedDictionary<TimeSpan, float[]> frames = parser.ParseRecordData(raw => raw / 10f, CalculateStatistic);

                Assert.True(parser.IsInitialized);
                Assert.Equal(4, parser.SensorValueArrayLength);
                // This is the date the header's TimeStamp field yields under the byte layout given
                // above.
                Assert.Equal(new DateTime(2024, 3, 14, 10, 30, 5, 123), parser.FirstFrameTimeStamp);
                Assert.Equal(new[] { TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(21) }, frames.Keys);
                Assert.Equal(new float[] { 1, 2, 3, 4 }, frames[TimeSpan.FromMilliseconds(1)]);
                // Frame 0 peaks at 4 after scaling; frame 1 has one loaded cell, 5, out of 4,
                // hence 25 %.
                Assert.Equal(4f, parser.GetSensorStatisticFrames()[0].MaxPressure);
                Assert.Equal(25, parser.GetSensorStatisticFrames()[1].PercPressureArea);
            }
            finally
            {
                // Runs in finally, so the file is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void CSVRecordParser_RefusesRecordWithoutMatrixDimension()
        {
            // The header lacks SensorMatrix_YDim, so the parser stays uninitialized and
            // ParseRecordData returns null instead of frames.
            CSVRecordParser parser = new CSVRecordParser("SensorMatrix_XDim;2;TimeStamp;030E180A1E057B00\n1000;10;20\n");

            Assert.False(parser.IsInitialized);
            Assert.Null(parser.ParseRecordData(raw => raw, CalculateStatistic));
        }
        #endregion

        #region Record info
        [Fact]
        public void RecordInfo_OfARecordFileIsInitializedWithItsDateTimeLabel()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The name's date, time and millisecond parts become the label's 24.03.14,
                // 10:30:05 and 123.
                string path = Path.Combine(folder.Path, "240314_103005_123.vprec");
                File.WriteAllText(path, "record");

                RecordInfo info = new RecordInfo(path);

                Assert.True(info.IsInitialized);
                Assert.Equal("Record: 24.03.14 10:30:05 123", info.RecordDateTimeLabel);
                // a copy of an info without remarks
                Assert.Equal(info.RecordDateTimeLabel, new RecordInfo(info).RecordDateTimeLabel);

                // a suffix after a minus is not part of the time stamp
                string copy = Path.Combine(folder.Path, "240314_103005_123-copy.vprec");
                File.WriteAllText(copy, "record");
                Assert.Equal("Record: 24.03.14 10:30:05 123", new RecordInfo(copy).RecordDateTimeLabel);
            }
        }

        [Fact]
        public void RecordListShowsParentsNewestFirstEachWithItsChildren()
        {
            // Records link to each other by Id and ParentRecordId; RecordStart is an ISO 8601 UTC
            // string that sets the order.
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

            // b (March) comes before a (January) because parents go newest first; a2 (Jan 3) then
            // a1 (Jan 2) follow a, with a2 linked through parent id "A", so parent matching
            // ignores case; x1 names a parent x that is not in the list and is left out.
            Assert.Equal(new[] { "b", "a", "a2", "a1" }, ordered.Select(r => r.Id));
        }
        #endregion

        #region Binary record conversion
        /// <summary>
        /// A record as the converter sees it: frames, device and sensor properties per stream and
        /// a record info table holding the format version.
        /// </summary>
        public class BinaryRecord : IBinaryConvertable, ISensorValuesFrames, ISensorProperties, IDeviceProperties,
            IIMUInfo, IIMUValuesFrames, IRecordInfo, ILastModified
        {
            /// <summary>
            /// One stream index addresses all three per-stream arrays, which the converter fills
            /// through the Set methods below.
            /// </summary>
            public const int Streams = 2;
            public SortedDictionary<DateTime, float[]>[] RawFrames = new SortedDictionary<DateTime, float[]>[Streams];
            public Dictionary<ushort, byte[]>[] SensorProperties = new Dictionary<ushort, byte[]>[Streams];
            public Dictionary<ushort, byte[]>[] DeviceProperties = new Dictionary<ushort, byte[]>[Streams];

            public BinaryRecord()
            {
                DataMemberConverterTable = new[]
                {
                    new ConverterTableItem("Version", () => BitConverter.GetBytes(Version), bytes => Version = BitConverter.ToDouble(bytes, 0)),
                };
            }

            public Endianess DataRecordEndianess { get; set; } = Endianess.LittleEndian;
            public ConverterTableItem[] DataMemberConverterTable { get; }
            public double Version { get; set; }
            public VisuPressSensorType VisuPressSensorType => VisuPressSensorType.PlantaPress;
            public DateTimeOffset LastModified { get; set; }
            public DateTime TimeStamp { get; set; }
            public uint StreamCount => Streams;
            public string[] IMUSupportedVersion => new string[Streams];
            public byte[] IMUDataRequestBitMaskByte { get; set; } = new byte[Streams];

            /// <summary>
            /// These setters store the dictionary they are given and return true; the
            /// TimeSpan-keyed and IMU members below accept nothing and return false or null.
            /// </summary>
            public bool SetCompleteRawFrames(int index, SortedDictionary<DateTime, float[]> frames, bool found) { RawFrames[index] = frames; return true; }
            public SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int index) => RawFrames[index];
            public bool SetCompleteFrames(int index, SortedDictionary<TimeSpan, float[]> frames) => false;
            public SortedDictionary<TimeSpan, float[]> GetCompleteFrames(int index) => null;
            public bool SetCompleteSensorProperties(int index, Dictionary<ushort, byte[]> properties, bool found) { SensorProperties[index] = properties; return true; }
            public Dictionary<ushort, byte[]> GetCompleteSensorProperties(int index) => SensorProperties[index];
            public bool SetCompleteDeviceProperties(int index, Dictionary<ushort, byte[]> properties, bool found) { DeviceProperties[index] = properties; return true; }
            public Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int index) => DeviceProperties[index];
            public IMUDataRequest GetIMUDataRequest(int index) => new IMUDataRequest();
            public int GetIMURawDataByteLength(int index) => 0;
            public bool SetCompleteIMURawFrames(int index, SortedDictionary<DateTime, MatrixIMUData> frames, bool found) => false;
            public SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int index) => null;
            public bool SetCompleteIMUFrames(int index, SortedDictionary<TimeSpan, MatrixIMUData> frames) => false;
            public SortedDictionary<TimeSpan, MatrixIMUData> GetCompleteIMUFrames(int index) => null;
        }

        private static BinaryRecord CreateBinaryRecord()
        {
            DateTime start = new DateTime(2024, 3, 14, 10, 30, 5, DateTimeKind.Utc);
            BinaryRecord record = new BinaryRecord { Version = BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES, TimeStamp = start };
            for (int stream = 0; stream < BinaryRecord.Streams; stream++)
            {
                // 3 cells per stream, and sensor serial numbers whose second byte differs, '0' or
                // '1', so any mix-up between streams fails the comparison.
                record.SensorProperties[stream] = new Dictionary<ushort, byte[]>
                {
                    { BaseConstants.PROP_SENSOR_NUMOFCELLS, TransferData.ConvertToBytesFrom((ushort)3, Endianess.LittleEndian) },
                    { BaseConstants.PROP_SENSOR_SERIALNUMBER, new byte[] { 0x53, (byte)('0' + stream) } },
                };
                record.DeviceProperties[stream] = new Dictionary<ushort, byte[]> { { BaseConstants.PROP_DEVICE_SERIALNUMBER, new byte[] { 0x44, 0x31 } } };
                // Two frames 40 ms apart; the third cell carries the stream index, and -1 checks
                // that a negative float comes back intact.
                record.RawFrames[stream] = new SortedDictionary<DateTime, float[]>
                {
                    { start, new float[] { 1.5f, 2.5f, stream } },
                    { start.AddMilliseconds(40), new float[] { 10f, 0f, -1f } },
                };
            }
            return record;
        }

        [Fact]
        public async Task SensorDataRecordConverter_CompressedRecordRoundTrips()
        {
            BinaryRecord written = CreateBinaryRecord();

            // true asks for a compressed record; the returned stream goes straight to the loader.
            MemoryStream stream = await SensorDataRecordConverter.SaveRecordToStream(written, true);
            BinaryRecord read = await SensorDataRecordConverter.LoadRecordFromStream<BinaryRecord>(stream);

            // The version comes from the record info table; with it the cells are read as floats.
            Assert.Equal(written.Version, read.Version);
            for (int i = 0; i < BinaryRecord.Streams; i++)
            {
                // Keys, values and both property tables are compared per stream, so each stream's
                // data has to come back in its own slot.
                Assert.Equal(written.RawFrames[i].Keys, read.RawFrames[i].Keys);
                Assert.Equal(written.RawFrames[i].Values, read.RawFrames[i].Values);
                Assert.Equal(written.SensorProperties[i], read.SensorProperties[i]);
                Assert.Equal(written.DeviceProperties[i], read.DeviceProperties[i]);
            }
        }

        [Fact]
        public async Task SensorDataRecordConverter_TruncatedRecordKeepsTheCompleteDevices()
        {
            // Saved uncompressed, then cut; the test expects stream 0 read in full with both of
            // its frames and stream 1 left null.
            MemoryStream stream = await SensorDataRecordConverter.SaveRecordToStream(CreateBinaryRecord(), false);
            byte[] bytes = stream.ToArray();
            // Cut into the frames of the second device.
            MemoryStream truncated = new MemoryStream(bytes, 0, bytes.Length - 10);

            BinaryRecord read = await SensorDataRecordConverter.LoadRecordFromStream<BinaryRecord>(truncated);

            Assert.Equal(2, read.RawFrames[0].Count);
            Assert.Null(read.RawFrames[1]);
        }

        [Fact]
        public async Task Record_SavedWithTheDefaultSettingsIsReadByTheBinaryReader()
        {
            // SaveRecordDataAsync takes this branch; its record model needs WPF, which Mono lacks.
            // The readers of 003 and SolleVo read binary records only.
            using (TempFolder folder = new TempFolder())
            {
                string path = Path.Combine(folder.Path, "240314_103005_123.vprec");
                // The setting picks the same writer the record save uses, the binary converter or
                // the custom serializer, and in either case the binary reader is expected to read
                // the file.
                if (MeasuringComponents.Properties.Settings.Default.SerializeRecordsAsBinary)
                    await SensorDataRecordConverter.SaveRecordToBinaryFile(CreateBinaryRecord(), path, BaseConstants.CompressBinaryRecords);
                else
                    await VisuPress.Serializing.CustomSerializer.SaveToFile(CreateBinaryRecord(), path, false, false, true);

                RecordDataMetaInfo read = await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(path);

                Assert.NotNull(read);
                // Only the version is checked, against the value CreateBinaryRecord set.
                Assert.Equal(BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES, read.Version);
            }
        }
        #endregion
    }
}
