/*
 * Creates the table holding one BoxNow shipping zone per row at plugin installation, with one
 * column for each property the seed migrations set.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace Nop.Plugin.Shipping.BoxNow.Migrations
{
    [NopMigration("2025/09/06 00:00:00:0000000", "BoxNow: create ShippingZones table (install)", MigrationProcessType.Installation)]
    public class ShippingZonesInstallationMigration : AutoReversingMigration
    {
        private const string TableName = "BoxNowShippingZone";

        /// <summary>
        /// As an AutoReversingMigration, its rollback is derived from the Create.Table expression
        /// and drops the table.
        /// </summary>
        public override void Up()
        {
            // The existence check lets Up rerun over a database that already has the table.
            if (!Schema.Table(TableName).Exists())
            {
                // Country stores a country Id; new rows default to COD off, enabled, and empty
                // text.
                Create.Table(TableName)
                    .WithColumn("Id").AsInt32().PrimaryKey().Identity()
                    .WithColumn("Country").AsInt32().NotNullable()
                    .WithColumn("ShippingCost").AsDecimal(18, 4).NotNullable()
                    .WithColumn("FreeDeliveryThreshold").AsDecimal(18, 4).NotNullable()
                    .WithColumn("EnableCodPayment").AsBoolean().NotNullable().WithDefaultValue(false)
                    .WithColumn("Enabled").AsBoolean().NotNullable().WithDefaultValue(true)
                    .WithColumn("Description").AsString(2048).NotNullable().WithDefaultValue("")
                    .WithColumn("WidgetScript").AsString(2048).NotNullable().WithDefaultValue("");
            }
        }
    }
}
