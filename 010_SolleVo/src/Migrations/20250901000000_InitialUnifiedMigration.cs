/*
 * Creates the first database layout: five schemas, each holding one table, for account master
 * data, account images, PDF reports, record files and record metadata. Up first ensures each
 * schema exists and then creates its table, so the schema calls must stay ahead of the CreateTable
 * calls that name them. Each table has a single text primary key and no foreign keys or indexes.
 * Rows in different tables are therefore linked only by equal AccountNumber or Id values. Down
 * drops the five tables again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SolleVo.Migrations
{
    /// <inheritdoc />
    public partial class InitialUnifiedMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The schema names here must match the schema arguments of CreateTable below and of
            // DropTable in Down. Otherwise a table is created in, or looked for in, the wrong
            // schema.
            migrationBuilder.EnsureSchema(
                name: "ImageDataCoreSchema1");

            // MasterDataSchema1 is also the schema the later migration targets when it adds
            // columns to MasterData.
            migrationBuilder.EnsureSchema(
                name: "MasterDataSchema1");

            migrationBuilder.EnsureSchema(
                name: "PdfReportDataSchema1");

            migrationBuilder.EnsureSchema(
                name: "RecordDataSchema1");

            migrationBuilder.EnsureSchema(
                name: "RecordInfoCoreSchema1");

            // AccountNumber alone is the primary key, so ImageDataCore holds at most one image per
            // account. The image is kept as Base64 text rather than as a BLOB, with its format
            // name in a separate column.
            migrationBuilder.CreateTable(
                name: "ImageDataCore",
                schema: "ImageDataCoreSchema1",
                columns: table => new
                {
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: false),
                    Base64Image = table.Column<string>(type: "TEXT", nullable: true),
                    ImageFormat = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A second row with the same AccountNumber violates PK_ImageDataCore, so
                    // storing a new image for an account means replacing the existing row.
                    table.PrimaryKey("PK_ImageDataCore", x => x.AccountNumber);
                });

            // MasterData keeps one row per account with personal, address, body and insurance
            // fields. Id is a Guid column but not the key. The value-type columns are NOT NULL, so
            // every insert must supply them: Birthday, Height, Weight, DateOfExpireInsuranceCard
            // and the integer-coded FormOfAddress, Title, State, InsuredClassification and Gender.
            // All text columns except the key are nullable. Dates are stored in TEXT columns, and
            // the unsigned Height in an INTEGER column.
            migrationBuilder.CreateTable(
                name: "MasterData",
                schema: "MasterDataSchema1",
                columns: table => new
                {
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<double>(type: "REAL", nullable: false),
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    FormOfAddress = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<int>(type: "INTEGER", nullable: false),
                    GivenName = table.Column<string>(type: "TEXT", nullable: true),
                    FamilyName = table.Column<string>(type: "TEXT", nullable: true),
                    Birthday = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Street = table.Column<string>(type: "TEXT", nullable: true),
                    HouseNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PostalCode = table.Column<string>(type: "TEXT", nullable: true),
                    City = table.Column<string>(type: "TEXT", nullable: true),
                    State = table.Column<int>(type: "INTEGER", nullable: false),
                    Country = table.Column<string>(type: "TEXT", nullable: true),
                    TelephoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    MobileNumber = table.Column<string>(type: "TEXT", nullable: true),
                    EmailAddress = table.Column<string>(type: "TEXT", nullable: true),
                    Height = table.Column<ushort>(type: "INTEGER", nullable: false),
                    Weight = table.Column<double>(type: "REAL", nullable: false),
                    ShoeSizeCodes = table.Column<string>(type: "TEXT", nullable: true),
                    LastUsedDeviceSetConfiguration = table.Column<string>(type: "TEXT", nullable: true),
                    Insoles = table.Column<string>(type: "TEXT", nullable: true),
                    HealthInsurance = table.Column<string>(type: "TEXT", nullable: true),
                    HealthInsuranceId = table.Column<string>(type: "TEXT", nullable: true),
                    DateOfExpireInsuranceCard = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InsuredClassification = table.Column<int>(type: "INTEGER", nullable: false),
                    ExtendedInsuredClassification = table.Column<string>(type: "TEXT", nullable: true),
                    Gender = table.Column<int>(type: "INTEGER", nullable: false),
                    ExtendedInsuranceCardId = table.Column<string>(type: "TEXT", nullable: true),
                    RemarkList = table.Column<string>(type: "TEXT", nullable: true),
                    TagList = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is AccountNumber, the same value ImageDataCore is keyed by; that
                    // shared value is how an account's image row matches its master data row.
                    // Nothing in the schema requires the image's account to exist here.
                    table.PrimaryKey("PK_MasterData", x => x.AccountNumber);
                });

            // PdfReportData and RecordData have the same five-column shape: a text Id key, an
            // optional AccountNumber, a file name, the raw file bytes as a BLOB and a nullable
            // DateTimeOffset stored as text.
            migrationBuilder.CreateTable(
                name: "PdfReportData",
                schema: "PdfReportDataSchema1",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Filename = table.Column<string>(type: "TEXT", nullable: true),
                    ReportData = table.Column<byte[]>(type: "BLOB", nullable: true),
                    LastModified = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is Id, not AccountNumber, so one account can own any number of
                    // reports.
                    table.PrimaryKey("PK_PdfReportData", x => x.Id);
                });

            // Same layout as PdfReportData, except that the bytes column is named RecordData, the
            // same name as its table.
            migrationBuilder.CreateTable(
                name: "RecordData",
                schema: "RecordDataSchema1",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Filename = table.Column<string>(type: "TEXT", nullable: true),
                    RecordData = table.Column<byte[]>(type: "BLOB", nullable: true),
                    LastModified = table.Column<DateTimeOffset>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // As with reports, many rows may share an AccountNumber; only Id must be
                    // unique.
                    table.PrimaryKey("PK_RecordData", x => x.Id);
                });

            // RecordInfoCore stores metadata for each record: its type, parent record, timing,
            // format and data versions, report and child flags, file details and display strings.
            // RecordStart, RecordEnd and LastModified are required, while OriginalTimeStamp is
            // optional. Both versions are REAL. The two bool flags become INTEGER columns, and
            // RecordFileSize, a ulong, is also stored as INTEGER.
            migrationBuilder.CreateTable(
                name: "RecordInfoCore",
                schema: "RecordInfoCoreSchema1",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    RecordInfoTypeId = table.Column<string>(type: "TEXT", nullable: true),
                    ParentRecordId = table.Column<string>(type: "TEXT", nullable: true),
                    ParentRecordFileName = table.Column<string>(type: "TEXT", nullable: true),
                    RecordDescription = table.Column<string>(type: "TEXT", nullable: true),
                    RecordFormatVersion = table.Column<double>(type: "REAL", nullable: false),
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: true),
                    LastModified = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<double>(type: "REAL", nullable: false),
                    RecordStart = table.Column<DateTime>(type: "TEXT", nullable: false),
                    OriginalTimeStamp = table.Column<DateTime>(type: "TEXT", nullable: true),
                    RecordEnd = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RemarkList = table.Column<string>(type: "TEXT", nullable: true),
                    HasPdfReport = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasChildRecords = table.Column<bool>(type: "INTEGER", nullable: false),
                    RecordFile = table.Column<string>(type: "TEXT", nullable: true),
                    UniqueRecordFilename = table.Column<string>(type: "TEXT", nullable: true),
                    RecordDateTimeLabel = table.Column<string>(type: "TEXT", nullable: true),
                    MasterDataDisplayString = table.Column<string>(type: "TEXT", nullable: true),
                    RemarksShortString = table.Column<string>(type: "TEXT", nullable: true),
                    RecordFileSize = table.Column<ulong>(type: "INTEGER", nullable: false),
                    RecordFileModified = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // No foreign key is declared for ParentRecordId, so the database accepts a
                    // parent Id that matches no row.
                    table.PrimaryKey("PK_RecordInfoCore", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped in the same order Up created them. Since no foreign keys link
            // them, the order is not constrained.
            migrationBuilder.DropTable(
                name: "ImageDataCore",
                schema: "ImageDataCoreSchema1");

            migrationBuilder.DropTable(
                name: "MasterData",
                schema: "MasterDataSchema1");

            migrationBuilder.DropTable(
                name: "PdfReportData",
                schema: "PdfReportDataSchema1");

            migrationBuilder.DropTable(
                name: "RecordData",
                schema: "RecordDataSchema1");

            // After this last drop, the schemas ensured in Up still remain in the database.
            migrationBuilder.DropTable(
                name: "RecordInfoCore",
                schema: "RecordInfoCoreSchema1");
        }
    }
}
