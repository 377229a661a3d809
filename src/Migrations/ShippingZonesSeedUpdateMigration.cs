/*
 * Reseeds the Greece and Cyprus zones when an existing installation is updated. It follows the
 * same lookup and upsert path as the install-time seed, except that the Greek cost and threshold
 * come from the saved BoxNowSettings. Services are resolved from the engine container and their
 * async calls are blocked on because Up is synchronous.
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
    /// The Update process type makes this run when the plugin is updated rather than at a fresh
    /// install.
    /// </summary>
    [NopMigration("2025/09/06 00:02:00:0000000", "BoxNow: seed default shipping zones (update)", MigrationProcessType.Update)]
    public class ShippingZonesSeedUpdateMigration : AutoReversingMigration
    {
        public override void Up()
        {
            // Any exception from resolving services or upserting is swallowed; once one is thrown,
            // the remaining steps are skipped and the migration still completes.
            try
            {
                var countryService = EngineContext.Current.Resolve<ICountryService>();
                var zoneService = EngineContext.Current.Resolve<IShippingZoneService>();
                // The settings supply the Greek cost and threshold, so this must resolve before
                // either zone is built.
                var settings = EngineContext.Current.Resolve<BoxNowSettings>();

                // Hidden countries are included so disabled records still match by ISO code; a
                // missing country leaves its zone unwritten.
                var countries = countryService.GetAllCountriesAsync(0, true).GetAwaiter().GetResult();
                var gr = countries.FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, "GR", System.StringComparison.OrdinalIgnoreCase));
                var cy = countries.FirstOrDefault(c => string.Equals(c.TwoLetterIsoCode, "CY", System.StringComparison.OrdinalIgnoreCase));

                // If the settings hold ShippingCost 2.5 and FreeShipping 30, the Greek zone is
                // written with cost 2.5 and threshold 30.
                if (gr != null)
                {
                    zoneService.UpsertByCountryAsync(new BoxNowShippingZone
                    {
                        Country = gr.Id,
                        ShippingCost = settings.ShippingCost,
                        FreeDeliveryThreshold = settings.FreeShipping,
                        EnableCodPayment = false,
                        Enabled = true,
                        Description = "Άμεση παράδοση 24ώρες το 24ωρο στο Locker της επιλογής σου σε 1200+ σημεία Πανελλαδικά!",
                        WidgetScript = "https://widget-cdn.boxnow.gr/map-widget/client/v4.js"
                    }).GetAwaiter().GetResult();
                }

                // Cyprus keeps the same fixed values as the install seed: cost 10.0, threshold 0,
                // and Enabled false.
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
                // Best-effort; ignore if services not available
            }
        }
    }
}
