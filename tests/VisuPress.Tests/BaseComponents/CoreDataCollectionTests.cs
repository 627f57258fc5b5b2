/*
 * Tests the customer store against a temporary folder. Saving writes each customer's master data
 * file into a folder named after its Guid under the database folder. Loading rebuilds the
 * collection from those folders and skips any folder whose file can't be parsed. Deleting removes
 * a customer's folder, or moves a deleted record's child records up beside it. Every collection
 * comes fresh from NewCollection, so a load only sees what an earlier collection left on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class CoreDataCollectionTests
    {
        /// <summary>
        /// Program settings whose database folder is a temporary folder.
        /// </summary>
        private sealed class TempGeneralSettings : GeneralSettingsBase
        {
            private readonly string m_Root;

            public TempGeneralSettings(string root) { m_Root = root; }

            public override LogLevel DefinedLogLevel { get; set; } = LogLevel.Information;
            /// <summary>
            /// Returns the given default for every mode-specific key, so no setting comes from
            /// anywhere else.
            /// </summary>
            protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "") => defaultValue;
            public override string GetVisuPressDocumentFolder() => Path.Combine(m_Root, "Documents");
            public override string GetVisuPressDatabaseFilename() => "VisuPress.db";
            /// <summary>
            /// The tests build their expected paths from this folder and the master data file name
            /// below, so changing either breaks those asserts.
            /// </summary>
            public override string GetVisuPressDatabaseFolder() => Path.Combine(m_Root, "Customers");
            public override string GetVisuPressMasterDataFilename() => "MasterData.json";
            public override string GetVisuPressMasterDataFileExtension() => ".json";
            public override string GetVisuPressRecordDataFileExtension() => ".vprec";
            public override string GetVisuPressArchivDataFileExtension() => ".vparc";
            public override string GetVisuPressRecordDataTmpInfoFileExtension() => ".vprec~";
            public override string GetVisuPressMasterDataImageFilename() => "Image";
            public override string GetVisuPressLiveMarkerFolder() => Path.Combine(m_Root, "LiveMarker");
        }

        private sealed class TempSettings : IVisuPressSettings
        {
            public GeneralSettingsBase GeneralSettings { get; set; }
            public string VisuPressMode { get; set; } = "";
        }

        private static CoreDataCollection<HumanPatientDataCore> NewCollection(string root)
        {
            // The settings go through a local because the constructor takes them by ref, and a ref
            // argument needs a variable.
            IVisuPressSettings settings = new TempSettings { GeneralSettings = new TempGeneralSettings(root) };
            return new CoreDataCollection<HumanPatientDataCore>(ref settings);
        }

        [Fact]
        public async Task SaveLoadDelete_Customer()
        {
            using var temp = new TempFolder();
            var customer = new HumanPatientDataCore { Guid = Guid.NewGuid(), GivenName = "Anna", FamilyName = "Muster", Height = 172 };
            var customerFolder = Path.Combine(temp.Path, "Customers", customer.Guid.ToString());

            // The customer is saved through one collection and loaded through another, so the load
            // has to read the file written here rather than any in-memory state.
            Assert.True(await NewCollection(temp.Path).SaveDataAsync(customer));
            Assert.True(File.Exists(Path.Combine(customerFolder, "MasterData.json")));

            var collection = NewCollection(temp.Path);
            Assert.True(await collection.LoadCollectionAsync());
            var loaded = Assert.Single(collection.Collection);
            Assert.Equal(customer.Guid, loaded.Guid);
            Assert.Equal("Anna Muster", loaded.MasterDataShortDisplayString);
            Assert.Equal("Anna Muster (?)", loaded.MasterDataFullDisplayString);
            Assert.Equal((ushort)172, loaded.Height);

            // An extra subfolder makes the customer folder non-empty, so the delete has to remove
            // it together with its contents.
            Directory.CreateDirectory(Path.Combine(customerFolder, "Exports"));
            Assert.True(await collection.DeleteDataAsync(loaded));
            Assert.False(Directory.Exists(customerFolder));
            Assert.Equal(0, collection.Count);
        }

        [Fact]
        public async Task DeleteRecordDataAsync_MovesChildrenUpUnderFreeNamesAndFailsForARecordItCannotDelete()
        {
            using var temp = new TempFolder();
            string folder = Path.Combine(temp.Path, "Customers", "1001");
            Directory.CreateDirectory(Path.Combine(folder, "24122023_153045"));
            foreach (string file in new[] { "24122023_153045.vprec", "24122023_153045.vprec~", "24122023_153146.vprec", "24122023_153146.vprec~" })
            {
                File.WriteAllText(Path.Combine(folder, file), file);
                // Replace maps both of the parent's names onto the second record's name, so the
                // subfolder ends up with only a .vprec and a .vprec~ under that name, each holding
                // "child" and written twice.
                File.WriteAllText(Path.Combine(folder, "24122023_153045", file.Replace("153045", "153146")), "child");
            }
            // A record info made from another kind of file leaves the names the delete uses alone.
            new RecordInfoCore(Path.Combine(folder, "24122023_153146.vprec~"));
            var child = new RecordInfoCore { RecordFile = Path.Combine(folder, "24122023_153045", "24122023_153146.vprec") };
            // The parent lists the child, whose file sits in the subfolder named after the parent
            // record.
            var parent = new RecordInfoCore { RecordFile = Path.Combine(folder, "24122023_153045.vprec"), HasChildRecords = true, ChildRecordsInfoList = new List<RecordInfoCore> { child } };

            Assert.True(await NewCollection(temp.Path).DeleteRecordDataAsync(parent));

            // Afterwards the parent's files and subfolder are gone and the sibling's two files
            // keep their names. The child's pair moves up with _2 added because its own name is
            // already taken. Ordinal sorting makes the comparison independent of listing order.
            Assert.Equal(new[] { "24122023_153146.vprec", "24122023_153146.vprec~", "24122023_153146_2.vprec", "24122023_153146_2.vprec~" },
                Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            // The child's info is updated to its new path.
            Assert.Equal(Path.Combine(folder, "24122023_153146_2.vprec"), child.RecordFile);
            // The sibling's file still holds its own name, so the move did not overwrite it.
            Assert.Equal("24122023_153146.vprec~", File.ReadAllText(Path.Combine(folder, "24122023_153146.vprec~")));
            Assert.Equal("child", File.ReadAllText(Path.Combine(folder, "24122023_153146_2.vprec")));

            // A record whose folder does not exist makes the delete return false.
            var missing = new RecordInfoCore { RecordFile = Path.Combine(folder, "gone", "24122023_153247.vprec") };
            Assert.False(await NewCollection(temp.Path).DeleteRecordDataAsync(missing));
        }

        [Fact]
        public async Task LoadCollectionAsync_SkipsFolderWithUnreadableMasterData()
        {
            using var temp = new TempFolder();
            var brokenFolder = Path.Combine(temp.Path, "Customers", Guid.NewGuid().ToString());
            Directory.CreateDirectory(brokenFolder);
            // A master data file that isn't valid JSON; the load still reports success and leaves
            // this customer out.
            File.WriteAllText(Path.Combine(brokenFolder, "MasterData.json"), "{ not json");

            var collection = NewCollection(temp.Path);
            Assert.True(await collection.LoadCollectionAsync());
            Assert.Equal(0, collection.Count);
        }
    }
}
