/*
 * An Entity Framework Core context over a SQLite file, mapping five entity types to named tables
 * and giving each a primary key. The file path is read from the application settings each time the
 * context is configured, so that setting must hold the final path before the context is first
 * used. The constructor also fetches the shared DataHandler with the same settings object, so
 * creating a context may be what creates that instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using VisuPress.CoreTypes;
using VisuPress.Models.MasterData.Human;
using VisuPress.Models.PdfReportData;
using VisuPress.Models.RecordData;
using SolleVo.Sources;
using System.Linq;

namespace SolleVo
{
    public partial class HumanPatientDataModelConfiguration : IEntityTypeConfiguration<HumanPatientDataModel>
    {
        public HumanPatientDataModelConfiguration()
        {
        }
    }

    public partial class RecordInfoCoreConfiguration : IEntityTypeConfiguration<RecordInfoCore>
    {
        public RecordInfoCoreConfiguration()
        {
        }
    }

    /// <summary>
    /// Database backand, only needed on user side!
    /// </summary>
    public class DorroRixDBContext : DbContext
    {
        /// <summary>
        /// GetInstance returns any existing DataHandler, so a new one is built here only if none
        /// was created earlier.
        /// </summary>
        public DorroRixDBContext() : base()
        {
            // Take database handler instance from DorroRix settings (allows sharing settings and data across multiple sub-apps
            m_DataHandler = DataHandler.GetInstance(SolleVo.Properties.Settings.Default);
        }

        private DataHandler m_DataHandler;
        public DataHandler DataHandler
        {
            get
            { 
                return m_DataHandler; 
            }
            private set 
            { 
                m_DataHandler = value; 
            }
        }

        // Define tables by their "DB <-> object relations"
        public DbSet<HumanPatientDataModel> Customers { get; set; }
        public DbSet<ImageDataCore> CustomersImages { get; set; }
        public DbSet<RecordInfoCore> CustomersRecordInfos { get; set; }
        public DbSet<RecordDataModel> CustomersRecords { get; set; }
        public DbSet<PdfReportDataModel> CustomersPdfReports { get; set; }


        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Database backend configuration...
            SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
            // The connection string holds only the data source, so every other SQLite option stays
            // at its default.
            connectionStringBuilder.DataSource = SolleVo.Properties.Settings.Default.CurrentUsedDatabaseFilePath;
            optionsBuilder.UseSqlite(connectionStringBuilder.ToString());

            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Assign all tables
            modelBuilder.Entity<HumanPatientDataModel>().ToTable(
                "MasterData",
                "MasterDataSchema1");

            modelBuilder.Entity<ImageDataCore>().ToTable(
                "ImageDataCore",
                "ImageDataCoreSchema1");

            modelBuilder.Entity<RecordInfoCore>().ToTable(
                "RecordInfoCore",
                "RecordInfoCoreSchema1");

            modelBuilder.Entity<RecordDataModel>().ToTable(
                "RecordData",
                "RecordDataSchema1");

            modelBuilder.Entity<PdfReportDataModel>().ToTable(
               "PdfReportData",
               "PdfReportDataSchema1");

            // Customer rows are keyed by AccountNumber, so two customers with the same account
            // number cannot both be stored.
            modelBuilder.Entity<HumanPatientDataModel>(entity =>
            {
                entity.HasKey(e => e.AccountNumber);
            });
            // This is applied after the key is set, so anything the configuration sets on the same
            // entity is layered on top of what is set here.
            modelBuilder.ApplyConfiguration(new HumanPatientDataModelConfiguration());

            #region Configure primary key constraint for each table
            modelBuilder.Entity<ImageDataCore>(entity =>
            {
                // ImageDataCore also uses AccountNumber as its key, which allows at most one image
                // row per account number.
                modelBuilder.Entity<ImageDataCore>().HasKey(e => e.AccountNumber);
            });

            modelBuilder.Entity<RecordInfoCore>(entity =>
            {
                // Exclusion
                modelBuilder.Entity<RecordInfoCore>().Ignore(e => e.RecordFileInfo);

                modelBuilder.Entity<RecordInfoCore>().HasKey(e => e.Id);
            });
            modelBuilder.ApplyConfiguration(new RecordInfoCoreConfiguration());

            modelBuilder.Entity<RecordDataModel>(entity =>
            {
                modelBuilder.Entity<RecordDataModel>().HasKey(e => e.Id);
            });

            modelBuilder.Entity<PdfReportDataModel>(entity =>
            {
                modelBuilder.Entity<PdfReportDataModel>().HasKey(e => e.Id);
            });
            #endregion

            base.OnModelCreating(modelBuilder);
        }
    }
}
