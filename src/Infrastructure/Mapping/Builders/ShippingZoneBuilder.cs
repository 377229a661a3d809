/*
 * Defines the database table built for BoxNowShippingZone. A zone has an identity key, a country
 * stored as an int, money amounts, two flags and two text fields. The same column set is written
 * out in ShippingZonesUpdateMigration, so a change here needs the matching change there to keep
 * both ways of creating the table alike.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Data.Migrations;

namespace Nop.Plugin.Shipping.BoxNow.Infrastructure.Mapping.Builders
{
    /// <summary>
    /// Represents a BoxNowShippingZone entity builder
    /// </summary>
   public class ShippingZoneBuilder : NopEntityBuilder<BoxNowShippingZone>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // decimal(18,4) keeps four fractional digits, so 3.5 is stored as 3.5000. The defaults
            // (COD off, enabled on, empty strings) let inserts that omit those columns still
            // satisfy NotNullable.
            table.WithColumn(nameof(BoxNowShippingZone.Id)).AsInt32().PrimaryKey().Identity()
                 .WithColumn(nameof(BoxNowShippingZone.Country)).AsInt32().NotNullable()
                 .WithColumn(nameof(BoxNowShippingZone.ShippingCost)).AsDecimal(18,4).NotNullable()
                 .WithColumn(nameof(BoxNowShippingZone.FreeDeliveryThreshold)).AsDecimal(18,4).NotNullable()
                 .WithColumn(nameof(BoxNowShippingZone.EnableCodPayment)).AsBoolean().NotNullable().WithDefaultValue(false)
                 .WithColumn(nameof(BoxNowShippingZone.Enabled)).AsBoolean().NotNullable().WithDefaultValue(true)
                 .WithColumn(nameof(BoxNowShippingZone.Description)).AsString(2048).NotNullable().WithDefaultValue("")
                 .WithColumn(nameof(BoxNowShippingZone.WidgetScript)).AsString(2048).NotNullable().WithDefaultValue("");
        }

        #endregion
    }
}
