/*
 * Seeds default zones for Greece and Cyprus at installation by looking countries up through the
 * country service and passing one zone per country to the zone service. Both services come from
 * the engine container, and each async call is blocked on because Up is synchronous.
 */
using System.Linq;
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Core.Infrastructure;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Plugin.Shipping.BoxNow.Domain;

namespace Nop.Plugin.Shipping.BoxNow.Migrations
{
    /// <summary>
    /// Its version sorts after the table-creation migration, so the table already exists when
    /// seeding runs.
    /// </summary>
    [NopMigration("2025/09/06 00:00:05:0000000", "BoxNow: seed default shipping zones (install)", MigrationProcessType.Installation)]
    public class ShippingZonesSeedMigration : Migration
    {
        public override void Up()
        {
            // Both upserts share one try, so a failure while writing Greece also skips Cyprus, and
            // the migration still completes.
            try
            {
                var countryService = EngineContext.Current.Resolve<ICountryService>();
                var zoneService = EngineContext.Current.Resolve<IShippingZoneService>();

                // Loads every country, hidden ones included, so a disabled Greece or Cyprus record
                // is still found by ISO code.
                var countries = countryService.GetAllCountriesAsync(0, true).GetAwaiter().GetResult();
                // The match ignores case, so a stored "gr" also counts; when no country matches,
                // the variable is null and that zone is not written.
                var gr = countries.FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, "GR", System.StringComparison.OrdinalIgnoreCase));
                var cy = countries.FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, "CY", System.StringComparison.OrdinalIgnoreCase));

                if (gr != null)
                {
                    // Greece is written enabled with a fixed cost of 3.0 and a free-delivery
                    // threshold of 0.
                    zoneService.UpsertByCountryAsync(new BoxNowShippingZone
                    {
                        Country = gr.Id,
                        ShippingCost = 3.0m,
                        FreeDeliveryThreshold = 0m,
                        EnableCodPayment = false,
                        Enabled = true,
                        Description = "Άμεση παράδοση 24ώρες το 24ωρο στο Locker της επιλογής σου σε 1200+ σημεία Πανελλαδικά!",
                        WidgetScript = "https://widget-cdn.boxnow.gr/map-widget/client/v4.js"
                    }).GetAwaiter().GetResult();
                }

                // Cyprus is written with Enabled false and a fixed cost of 10.0.
                if (cy != null)
                {
                    zoneService.UpsertByCountryAsync(new BoxNowShippingZone
                    {
                        Country = cy.Id,
                        ShippingCost = 10.0m,
                        FreeDeliveryThreshold = 0m,
                        EnableCodPayment = false,
                        Enabled = false,
                        Description = "BOX NOW Lockers | Γρήγορη παράδοση, 24/7",
                        WidgetScript = "https://widget-cdn.boxnow.cy/map-widget/client/v5.js"
                    }).GetAwaiter().GetResult();
                }
            }
            catch
            {
                // Best-effort seed; ignore if services not ready during install
            }
        }

        /// <summary>
        /// Down does nothing, so rolling this migration back leaves any seeded rows in place.
        /// </summary>
        public override void Down() { }
    }
}
