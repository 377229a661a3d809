/*
 * Checks what the plug-in leaves in the database after the host's first start, after a restart
 * over the same data, and after uninstall through the admin plugin endpoint. The restart test
 * opens two hosts in turn on one temporary database file, changing settings and deleting texts in
 * between, to show that start-up rewrites the Greek zone from the saved settings and puts the
 * texts back.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace Nop.Plugin.Shipping.BoxNow.Tests
{
    /// <summary>
    /// Jobs 1-3: install on the host's first start, update migrations at every start, uninstall.
    /// </summary>
    public class InstallTests
    {
        [Fact]
        public async Task FirstStart_SeedsZones_SavesSettings_AddsTexts_ActivatesWidget()
        {
            await using var host = new BoxNowHost();
            var greece = await host.CountryIdAsync("GR");
            var cyprus = await host.CountryIdAsync("CY");

            // Exactly two zones are seeded, and each is found by country id because their order is
            // not asserted.
            var zones = await host.InScope(s => s.GetRequiredService<IShippingZoneService>().GetAllAsync());
            Assert.Equal(2, zones.Count);
            var gr = zones.Single(z => z.Country == greece);
            Assert.True(gr.Enabled);
            Assert.Equal(3m, gr.ShippingCost);
            var cy = zones.Single(z => z.Country == cyprus);
            Assert.False(cy.Enabled);
            Assert.Equal(10m, cy.ShippingCost);

            var settings = await host.SettingsAsync();
            // The settings record Greece's country id and hide COD by default.
            Assert.Equal(greece, settings.GreeceId);
            Assert.Equal("Payments.CashOnDelivery", settings.HidePayments);
            // Texts are installed under the plug-in's prefix, some in English and some in Greek.
            Assert.Equal("Client id", await host.InScope(s => s.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.Shipping.BoxNow.Fields.Clientid")));
            Assert.Equal("Χώρα", await host.InScope(s => s.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.Shipping.BoxNow.ShippingZones.Country")));
            var widgets = await host.InScope(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>());
            // The list must equal exactly this one name, so after install no other widget is
            // active.
            Assert.Equal(new[] { "Shipping.BoxNow" }, widgets.ActiveWidgetSystemNames);
        }

        [Fact]
        public async Task EveryStart_EnsuresLabels_AndReseedsGreeceFromSettings()
        {
            // A unique file name lets the two hosts below share data without touching other tests'
            // databases; the file is deleted at the end.
            var database = Path.Combine(Path.GetTempPath(), $"boxnow-tests-{Guid.NewGuid():N}.db");
            await using (var first = new BoxNowHost(database))
            {
                // The first start seeds the Greek threshold of 60; after that, cost and threshold
                // change only in the settings, and the zone texts are deleted.
                Assert.Equal(60m, (await first.InScope(s => s.GetRequiredService<IShippingZoneService>().GetAllAsync())).First().FreeDeliveryThreshold);
                await first.SaveSettingsAsync(s => { s.ShippingCost = 4.5m; s.FreeShipping = 80m; });
                await first.InScope(s => s.GetRequiredService<ILocalizationService>().DeleteLocaleResourcesAsync("Plugins.Shipping.BoxNow.ShippingZones"));
            }

            // The first host is disposed before this one starts on the same file.
            await using var second = new BoxNowHost(database);
            var greece = await second.CountryIdAsync("GR");
            var zones = await second.InScope(s => s.GetRequiredService<IShippingZoneService>().GetAllAsync());
            var gr = zones.Single(z => z.Country == greece);
            // The Greek zone now takes 4.5 and 80 from the settings, while the zone count stays at
            // two and the other zone stays disabled.
            Assert.Equal(4.5m, gr.ShippingCost);
            Assert.Equal(80m, gr.FreeDeliveryThreshold);
            Assert.Equal(2, zones.Count);
            Assert.False(zones.Single(z => z.Country != greece).Enabled);
            // The deleted zone texts are back after the restart.
            Assert.Equal("Ενεργό", await second.InScope(s => s.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.Shipping.BoxNow.ShippingZones.Enabled")));
            Assert.Equal(4.5m, (await second.SettingsAsync()).ShippingCost);
            File.Delete(database);
        }

        [Fact]
        public async Task Uninstall_DeletesSettingsAndEveryText()
        {
            await using var host = new BoxNowHost();
            // Uninstall is posted with no body; afterwards no setting row named after the settings
            // class and no text under the plug-in's prefix may remain.
            var response = await host.CreateClient().PostAsync("/Admin/Plugin/Uninstall", null);

            Assert.True(response.IsSuccessStatusCode);
            Assert.Null(await host.InScope(s => Task.FromResult(s.GetRequiredService<IRepository<Nop.Core.Domain.Configuration.Setting>>().Table.FirstOrDefault(x => x.Name == nameof(BoxNowSettings)))));
            Assert.Equal(0, await host.InScope(s => Task.FromResult(s.GetRequiredService<IRepository<LocaleStringResource>>().Table.Count(r => r.ResourceName.StartsWith("Plugins.Shipping.BoxNow")))));
        }
    }
}
