/*
 * Registers a migration that creates or updates the offer table on Up and drops it on Down, using
 * helpers from the base migration class.
 */
using Nop.Data;
using Nop.Data.Migrations;
using ObneRia.Nop.Framework.Migrations;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Data.Migrations
{
    [NopMigration("2020/04/24 09:00:00:0000012", "Sale Of The Day base schema")]
	public class SchemaMigration : BasenorveRiaSchemaMigration
	{
		public SchemaMigration(IMigrationManager migrationManager) : base(migrationManager)
		{
		}

		public override void Up()
		{
            // This name must match the one in NameCompatibility so mapped queries reach this
            // table.
            this.CreateOrUpdateTableIfExist<SaleOfTheDayOffer>("SS_SOTD_SaleOfTheDayOffer");
        }

        public override void Down()
        {
	        this.DeleteTablesIfExist(new[] { "SS_SOTD_SaleOfTheDayOffer" });
		}
	}
}
