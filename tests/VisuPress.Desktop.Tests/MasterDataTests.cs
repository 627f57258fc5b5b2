/*
 * Works on HumanPatientDataCollection over real folders: saving, reloading, tagging and deleting
 * customers, exporting and importing them with their record files, refusing an archive without the
 * export marker, and listing a customer's records. Each test instance gets its own temp root, and
 * NewCollection builds a collection whose FolderSettings put database, documents and live markers
 * all in one subfolder of it. Building a second collection on the same database name reads the
 * first one's saved state, which is how the tests reload; Dispose removes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MasterDataComponents;
using MeasuringComponents;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Tests;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The customers' master data in a database folder of this machine, as the overview and the
    /// details page work with it.
    /// </summary>
    public class MasterDataTests : IDisposable
    {
        /// <summary>
        /// A new guid for each instance, so tests never share or see each other's folders.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "vpmd_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Removes the root with everything in it; errors are swallowed, for example when a
            // test never created the root.
            try { Directory.Delete(m_Root, true); } catch (Exception) { }
        }

        /// <summary>
        /// Settings whose database folder is a folder of the test.
        /// </summary>
        private sealed class FolderSettings : GeneralSettingsBase, IVisuPressSettings
        {
            private readonly string m_Folder;
            /// <summary>
            /// Creates the folder up front, so a collection can write into it right away.
            /// </summary>
            public FolderSettings(string folder) { m_Folder = folder; Directory.CreateDirectory(folder); }
            /// <summary>
            /// Returns itself as the general settings and ignores assignments.
            /// </summary>
            public GeneralSettingsBase GeneralSettings { get { return this; } set { } }
            public string VisuPressMode { get; set; } = "";
            public override LogLevel DefinedLogLevel { get; set; }
            /// <summary>
            /// Mode-specific settings always fall back to the caller's default.
            /// </summary>
            protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "") { return defaultValue; }
            public override string GetVisuPressDocumentFolder() { return m_Folder; }
            public override string GetVisuPressDatabaseFilename() { return "db"; }
            public override string GetVisuPressDatabaseFolder() { return m_Folder; }
            /// <summary>
            /// The import test names its archive entry after this file name.
            /// </summary>
            public override string GetVisuPressMasterDataFilename() { return "masterdata_info.vpdat"; }
            public override string GetVisuPressMasterDataFileExtension() { return ".vpdat"; }
            public override string GetVisuPressRecordDataFileExtension() { return ".vprec"; }
            public override string GetVisuPressArchivDataFileExtension() { return ".vpzip"; }
            public override string GetVisuPressRecordDataTmpInfoFileExtension() { return ".vprec~"; }
            public override string GetVisuPressMasterDataImageFilename() { return "masterdata_image"; }
            public override string GetVisuPressLiveMarkerFolder() { return m_Folder; }
        }

        private HumanPatientDataCollection NewCollection(string databaseName)
        {
            IVisuPressSettings settings = new FolderSettings(Path.Combine(m_Root, databaseName));
            // The settings are passed by ref, as the collection's constructor requires.
            return new HumanPatientDataCollection(ref settings);
        }

        private static HumanPatientData NewCustomer(HumanPatientDataCollection collection, string accountNumber, params string[] tags)
        {
            IVisuPressSettings settings = collection.VisuPressSettings;
            var customer = new HumanPatientData { Guid = Guid.NewGuid(), AccountNumber = accountNumber, FamilyName = "Berg", GivenName = "Ada" };
            // Core data is set up from the collection's settings before the tags are set; the
            // customer is not saved here.
            customer.InitializeCoreData(ref settings);
            customer.TagList = tags.ToList();
            return customer;
        }

        [Fact]
        public async Task Customer_CreatedFoundByTagSavedLoadedAgainAndDeleted()
        {
            HumanPatientDataCollection collection = NewCollection("db");
            HumanPatientData customer = NewCustomer(collection, "K-1", "#diabetes");
            Assert.True(await collection.SaveDataAsync(customer));
            // Saving adds the customer's tags to the collection's tag list.
            Assert.Equal(new[] { "#diabetes" }, collection.MasterDataTagList);

            // A tag added later is saved through the customer itself.
            customer.TagList.Add("#runner");
            // The customer saves itself, without going through the collection.
            Assert.True(await customer.SaveMasterDataAsync());

            HumanPatientDataCollection reloaded = NewCollection("db");
            Assert.True(await reloaded.LoadCollectionAsync());
            HumanPatientData loaded = reloaded.GetDataById(customer.Id);
            Assert.Equal("K-1", loaded.AccountNumber);
            Assert.Equal(new[] { "#diabetes", "#runner" }, reloaded.MasterDataTagList);
            // The reloaded customer is the same object the collection holds, and it carries the
            // tag added later.
            Assert.Same(loaded, reloaded.Collection.Single(data => data.TagList.Contains("#runner")));
            // An unknown id returns null rather than throwing.
            Assert.Null(reloaded.GetDataById(Guid.NewGuid()));

            Assert.True(await reloaded.DeleteDataAsync(new List<Guid> { loaded.Id }));
            Assert.Empty(reloaded.Collection);
            Assert.Empty(reloaded.MasterDataTagList);
            // Deleting also clears the tag list and removes the customer's data folder.
            Assert.False(Directory.Exists(Path.Combine(m_Root, "db", customer.DataFolderName)));
        }

        [Fact]
        public async Task Export_ImportedIntoAnotherDatabase_BringsTheCustomerWithItsRecords()
        {
            HumanPatientDataCollection source = NewCollection("source");
            HumanPatientData customer = NewCustomer(source, "K-2");
            Assert.True(await source.SaveDataAsync(customer));
            string childRecord = Path.Combine(customer.DataFolderPath, "rec", "child.vprec");
            Directory.CreateDirectory(Path.GetDirectoryName(childRecord));
            File.WriteAllText(childRecord, "record");

            // The id is given twice; the test only checks that the archive holds the export marker
            // and that the import brings back one customer with its record.
            string exportFile = await source.ExportDataAsync(new List<Guid> { customer.Id, customer.Id });
            using (ZipArchive archive = ZipFile.OpenRead(exportFile))
            {
                Assert.NotNull(archive.GetEntry(MasterDataCollectionBase.ExportMarkerEntryName));
            }

            HumanPatientDataCollection target = NewCollection("target");
            Assert.True(await target.ImportCollectionAsync(exportFile));
            Assert.Equal("K-2", target.GetDataById(customer.Id).AccountNumber);
            // The child record arrives under the same folder name in the target database, with its
            // content unchanged.
            Assert.Equal("record", File.ReadAllText(Path.Combine(m_Root, "target", customer.DataFolderName, "rec", "child.vprec")));
        }

        [Fact]
        public async Task Import_OfAFileWithoutExportMarker_IsRefused()
        {
            Directory.CreateDirectory(m_Root);
            string notAnExport = Path.Combine(m_Root, "other.vpzip");
            using (ZipArchive archive = ZipFile.Open(notAnExport, ZipArchiveMode.Create))
            {
                // The archive holds an entry named like a customer's master data file but has no
                // export marker entry.
                archive.CreateEntry(Guid.NewGuid() + "/masterdata_info.vpdat");
            }

            HumanPatientDataCollection target = NewCollection("target");
            Assert.False(await target.ImportCollectionAsync(notAnExport));
            // A refused import leaves the target collection empty.
            Assert.Empty(target.Collection);
        }

        /// <summary>A record's meta info: its sensor type, start day and parent record.</summary>
        private sealed class RecordMetaInfo : RecordDataMetaInfo
        {
            public RecordMetaInfo(VisuPressSensorType sensorType, int day, string parentRecordId)
            {
                // The fields are set directly; day is the only part of the start that varies
                // between records, which fixes their order.
                m_VisuPressSensorType = sensorType;
                m_strParentRecordId = parentRecordId;
                RecordGuid = Guid.NewGuid();
                TimeStamp = new DateTime(2024, 3, day, 9, 0, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>Writes a record into the folder under the name made from its start, as VisuPress stores it.</summary>
        private static RecordMetaInfo WriteRecord(string folder, VisuPressSensorType sensorType, int day, string parentRecordId = "")
        {
            var record = new RecordMetaInfo(sensorType, day, parentRecordId);
            Directory.CreateDirectory(folder);
            // The file name is built from the start in local time, and the content is one data
            // byte built with RecordBytes.Build.
            File.WriteAllBytes(Path.Combine(folder, RecordInfo.CreateRecordFilename(record.TimeStamp.ToLocalTime())), RecordBytes.Build(record, new byte[] { 1 }, false));
            return record;
        }

        [Fact]
        public async Task RecordList_ListsParentsWithTheirChildrenAndARecordWithoutInfoFile()
        {
            HumanPatientDataCollection collection = NewCollection("db");
            HumanPatientData customer = NewCustomer(collection, "K-3");
            Assert.True(await collection.SaveDataAsync(customer));
            string folder = customer.DataFolderPath;
            // The parent starts on day 1 and its child on day 2.
            RecordMetaInfo parent = WriteRecord(folder, VisuPressSensorType.PlantaPress, 1);
            // a child record lies in the folder named after its parent's file
            string parentFolder = Path.Combine(folder, Path.GetFileNameWithoutExtension(RecordInfo.CreateRecordFilename(parent.TimeStamp.ToLocalTime())));
            RecordMetaInfo child = WriteRecord(parentFolder, VisuPressSensorType.PlantaPress, 2, parent.RecordId);
            // the first listing writes their info files
            await RecordLists.ReadLocalRecordInfosAsync(customer);
            // a record just downloaded or saved, without its info file yet, and a seat-mat record
            RecordMetaInfo later = WriteRecord(folder, VisuPressSensorType.PlantaPress, 3);
            // Day 3 has no info file yet; the seat-mat record of day 4 must be filtered out by
            // sensor type.
            WriteRecord(folder, VisuPressSensorType.SeatMat, 4);

            // the PlantaPress page's record selection: newest first, the child after its parent
            List<RecordInfo> records = await RecordLists.OfSensorTypeAsync(await RecordLists.ReadLocalRecordInfosAsync(customer), VisuPressSensorType.PlantaPress);
            List<RecordInfo> sorted = RecordInfo.SortParentsWithChildren(records);

            // Newest parent first: day 3, then day 1 followed by its day-2 child, which stays
            // after its parent even though it is newer.
            Assert.Equal(new[] { later.RecordId, parent.RecordId, child.RecordId }, sorted.Select(r => r.Id));
            // deleting and comparing take each entry back as its core info
            foreach (RecordInfo record in sorted)
                Assert.Equal(record.Id, (await RecordInfo.ToCore(record)).Id);
        }
    }
}
