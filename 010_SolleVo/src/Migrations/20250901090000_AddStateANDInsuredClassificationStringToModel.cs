/*
 * Adds two nullable text columns, InsuredClassificationString and StateString, to MasterData. They
 * sit beside the integer State and InsuredClassification columns created earlier. Down drops the
 * two columns again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SolleVo.Migrations
{
    /// <inheritdoc />
    public partial class AddStateANDInsuredClassificationStringToModel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The new columns are nullable with no default, so rows that existed before this step
            // get NULL in both.
            migrationBuilder.AddColumn<string>(
                name: "InsuredClassificationString",
                schema: "MasterDataSchema1",
                table: "MasterData",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "StateString",
                schema: "MasterDataSchema1",
                table: "MasterData",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any text stored in them; the integer State and
            // InsuredClassification columns are untouched.
            migrationBuilder.DropColumn(
                name: "InsuredClassificationString",
                schema: "MasterDataSchema1",
                table: "MasterData");

            migrationBuilder.DropColumn(
                name: "StateString",
                schema: "MasterDataSchema1",
                table: "MasterData");
        }
    }
}
