using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress;
using VisuPress.Logging;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The customers' master data in a database folder of this machine, as the overview and the
    /// details page work with it.
    /// </summary>
    public class MasterDataTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "vpmd_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(m_Root, true); } catch (Exception) { }
        }

        /// <summary>
        /// Settings whose database folder is a folder of the test.
        /// </summary>
        private sealed class FolderSettings : GeneralSettingsBase, IVisuPressSettings
        {
            private readonly string m_Folder;
            public FolderSettings(string folder) { m_Folder = folder; Directory.CreateDirectory(folder); }
            public GeneralSettingsBase GeneralSettings { get { return this; } set { } }
            public string VisuPressMode { get; set; } = "";
            public override LogLevel DefinedLogLevel { get; set; }
            protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "") { return defaultValue; }
            public override string GetVisuPressDocumentFolder() { return m_Folder; }
            public override string GetVisuPressDatabaseFilename() { return "db"; }
            public override string GetVisuPressDatabaseFolder() { return m_Folder; }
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
            return new HumanPatientDataCollection(ref settings);
        }

        private static HumanPatientData NewCustomer(HumanPatientDataCollection collection, string accountNumber, params string[] tags)
        {
            IVisuPressSettings settings = collection.VisuPressSettings;
            var customer = new HumanPatientData { Guid = Guid.NewGuid(), AccountNumber = accountNumber, FamilyName = "Berg", GivenName = "Ada" };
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
            Assert.Equal(new[] { "#diabetes" }, collection.MasterDataTagList);

            // A tag added later is saved through the customer itself.
            customer.TagList.Add("#runner");
            Assert.True(await customer.SaveMasterDataAsync());

            HumanPatientDataCollection reloaded = NewCollection("db");
            Assert.True(await reloaded.LoadCollectionAsync());
            HumanPatientData loaded = reloaded.GetDataById(customer.Id);
            Assert.Equal("K-1", loaded.AccountNumber);
            Assert.Equal(new[] { "#diabetes", "#runner" }, reloaded.MasterDataTagList);
            Assert.Same(loaded, reloaded.Collection.Single(data => data.TagList.Contains("#runner")));
            Assert.Null(reloaded.GetDataById(Guid.NewGuid()));

            Assert.True(await reloaded.DeleteDataAsync(new List<Guid> { loaded.Id }));
            Assert.Empty(reloaded.Collection);
            Assert.Empty(reloaded.MasterDataTagList);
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

            string exportFile = await source.ExportDataAsync(new List<Guid> { customer.Id, customer.Id });
            using (ZipArchive archive = ZipFile.OpenRead(exportFile))
            {
                Assert.NotNull(archive.GetEntry(MasterDataCollectionBase.ExportMarkerEntryName));
            }

            HumanPatientDataCollection target = NewCollection("target");
            Assert.True(await target.ImportCollectionAsync(exportFile));
            Assert.Equal("K-2", target.GetDataById(customer.Id).AccountNumber);
            Assert.Equal("record", File.ReadAllText(Path.Combine(m_Root, "target", customer.DataFolderName, "rec", "child.vprec")));
        }

        [Fact]
        public async Task Import_OfAFileWithoutExportMarker_IsRefused()
        {
            Directory.CreateDirectory(m_Root);
            string notAnExport = Path.Combine(m_Root, "other.vpzip");
            using (ZipArchive archive = ZipFile.Open(notAnExport, ZipArchiveMode.Create))
            {
                archive.CreateEntry(Guid.NewGuid() + "/masterdata_info.vpdat");
            }

            HumanPatientDataCollection target = NewCollection("target");
            Assert.False(await target.ImportCollectionAsync(notAnExport));
            Assert.Empty(target.Collection);
        }
    }
}
