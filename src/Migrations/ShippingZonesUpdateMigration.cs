/*
 * Runs as an update migration that creates the BoxNowShippingZone table when it is absent and then
 * adds or updates Greek locale resources for the zone field labels. The create step is guarded by
 * an existence check, so a database that already has the table is left unchanged. Its column
 * definitions repeat ShippingZoneBuilder's, so the two must be kept alike. Label seeding gets the
 * localization service from the engine container and waits on its async call. Any failure there is
 * swallowed, so the migration still completes after the schema step.
 */
using System.Collections.Generic;
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Services.Localization;
using Nop.Core.Infrastructure;

namespace Nop.Plugin.Shipping.BoxNow.Migrations
{
    /// <summary>
    /// The version string sets this migration's order among migrations, and
    /// MigrationProcessType.Update marks it to run when the plugin is updated.
    /// </summary>
    [NopMigration("2025/09/06 00:01:00:0000000", "BoxNow: create ShippingZones table (update)", MigrationProcessType.Update)]
    public class ShippingZonesUpdateMigration : AutoReversingMigration
    {
        /// <summary>
        /// The table name is the entity class name, so renaming the class changes which table is
        /// checked and created.
        /// </summary>
        private const string TableName = nameof(BoxNowShippingZone);

        public override void Up()
        {
            // Ensure table exists (safety, in case plugin installed earlier than table added)
            if (!Schema.Table(TableName).Exists())
            {
                Create.Table(TableName)
                    .WithColumn(nameof(BoxNowShippingZone.Id)).AsInt32().PrimaryKey().Identity()
                    .WithColumn(nameof(BoxNowShippingZone.Country)).AsInt32().NotNullable()
                    .WithColumn(nameof(BoxNowShippingZone.ShippingCost)).AsDecimal(18,4).NotNullable()
                    .WithColumn(nameof(BoxNowShippingZone.FreeDeliveryThreshold)).AsDecimal(18,4).NotNullable()
                    .WithColumn(nameof(BoxNowShippingZone.EnableCodPayment)).AsBoolean().NotNullable().WithDefaultValue(false)
                    .WithColumn(nameof(BoxNowShippingZone.Enabled)).AsBoolean().NotNullable().WithDefaultValue(true)
                    .WithColumn(nameof(BoxNowShippingZone.Description)).AsString(2048).NotNullable().WithDefaultValue("")
                    .WithColumn(nameof(BoxNowShippingZone.WidgetScript)).AsString(2048).NotNullable().WithDefaultValue("");
            }

            // Seed Greek labels (translatable resources)
            try
            {
                // Resolved from the engine's container at run time rather than passed into the
                // migration.
                var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
                var labels = new Dictionary<string, string>()
                {
                    ["Plugins.Shipping.BoxNow.ShippingZones.Country"] = "Χώρα",
                    ["Plugins.Shipping.BoxNow.ShippingZones.ShippingCost"] = "Κόστος Αποστολής",
                    ["Plugins.Shipping.BoxNow.ShippingZones.FreeDeliveryThreshold"] = "Όριο Δωρεάν Αποστολής",
                    ["Plugins.Shipping.BoxNow.ShippingZones.EnableCodPayment"] = "Αντικαταβολή",
                    ["Plugins.Shipping.BoxNow.ShippingZones.Enabled"] = "Ενεργό",
                    ["Plugins.Shipping.BoxNow.ShippingZones.Description"] = "Περιγραφή",
                    ["Plugins.Shipping.BoxNow.ShippingZones.WidgetScript"] = "Widget Script"
                };
                // Waited on synchronously because Up is synchronous; an exception here, or from
                // Resolve above, ends in the empty catch and leaves the labels unseeded.
                localizationService.AddOrUpdateLocaleResourceAsync(labels).GetAwaiter().GetResult();
            }
            catch { }
        }
    }
}
