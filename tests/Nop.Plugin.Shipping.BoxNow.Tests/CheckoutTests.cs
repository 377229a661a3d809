/*
 * Runs the storefront checkout against a fresh host per test and checks the plug-in's answers for
 * shipping options, per-country zone pricing, the map widget script, the chosen locker and the
 * payment method list. Each test changes data through scoped services with InScope and then reads
 * the storefront over HTTP, so a change must be made before the request that should see it.
 * ShippingAnswer mirrors the JSON of the shipping-method endpoint so GetFromJsonAsync can read it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Plugin.Shipping.BoxNow.Services;
using Xunit;

namespace Nop.Plugin.Shipping.BoxNow.Tests
{
    /// <summary>
    /// Jobs 4, 5, 10-13: what the storefront's checkout asks of the plug-in.
    /// </summary>
    public class CheckoutTests
    {
        /// <summary>
        /// Only Options, Errors and FixedRate are bound; System.Text.Json skips other JSON
        /// properties by default, and the web defaults used by GetFromJsonAsync match names without
        /// regard to case.
        /// </summary>
        private record ShippingAnswer(List<ShippingOption> Options, List<string> Errors, decimal? FixedRate);

        /// <summary>
        /// An empty string still goes out as an application/json request, only with no content.
        /// </summary>
        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task ShippingMethod_ErrorsForEmptyCartOrNoCountry_NoOptionWhileLicenceRefused()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();

            // The seeded customer has cart items and an address, yet the answer has no options and
            // no errors.
            var seeded = await client.GetFromJsonAsync<ShippingAnswer>("/Checkout/ShippingMethod");
            Assert.Empty(seeded.Options);
            Assert.Empty(seeded.Errors);

            await host.InScope(async s =>
            {
                var customers = s.GetRequiredService<IRepository<Customer>>();
                var customer = (await customers.GetAllAsync()).First();
                // Only the address id is cleared and the cart is left alone; the exact-match
                // assert below proves the missing address is the only error reported.
                customer.ShippingAddressId = null;
                await customers.UpdateAsync(customer);
            });
            Assert.Equal(new[] { "Shipping address is not set" }, (await client.GetFromJsonAsync<ShippingAnswer>("/Checkout/ShippingMethod")).Errors);

            await host.InScope(async s =>
            {
                var cart = s.GetRequiredService<IRepository<ShoppingCartItem>>();
                // The address is still unset when the cart is emptied, and the list then holds
                // only the empty-cart error, so the empty-cart check wins over the address check.
                foreach (var item in await cart.GetAllAsync())
                    await cart.DeleteAsync(item);
            });
            var empty = await client.GetFromJsonAsync<ShippingAnswer>("/Checkout/ShippingMethod");
            Assert.Equal(new[] { "No shipment items" }, empty.Errors);
            Assert.Empty(empty.Options);
        }

        [Fact]
        public async Task ZoneRules_CostAboveThreshold_ZeroThreshold_DescriptionFallback_DisabledZone()
        {
            await using var host = new BoxNowHost();
            var greece = await host.CountryIdAsync("GR");
            var cyprus = await host.CountryIdAsync("CY");
            var germany = await host.CountryIdAsync("DE");
            // Adds a zone for a country that has none, with threshold 0 and an empty description,
            // to reach the zero-threshold and description-fallback rules.
            await host.InScope(s => s.GetRequiredService<IShippingZoneService>().InsertAsync(new BoxNowShippingZone
            {
                Country = germany, ShippingCost = 7m, FreeDeliveryThreshold = 0m, Enabled = true, Description = "", WidgetScript = ""
            }));
            var settings = await host.SettingsAsync();

            await host.InScope(s =>
            {
                // The same service instance answers every call below, and identical cost inputs
                // give different results after each isAllowedCountry call, so that call picks the
                // zone that later GetShippingCost and GetShippingDescription calls read; call
                // order matters.
                var service = s.GetRequiredService<BoxNowService>();
                Assert.True(service.isAllowedCountry(greece));
                // Greek zone, cost 3 and threshold 60: a subtotal of exactly 60 still pays 3 and
                // 60.01 ships free, so free delivery starts strictly above the threshold.
                Assert.Equal(3m, service.GetShippingCost(60m));
                Assert.Equal(0m, service.GetShippingCost(60.01m));
                Assert.StartsWith("Άμεση παράδοση", service.GetShippingDescription());

                Assert.True(service.isAllowedCountry(germany));
                // A zero threshold turns free delivery off instead of making every order free:
                // even 1000 pays the zone's 7.
                Assert.Equal(7m, service.GetShippingCost(1000m));
                // The new zone's description is empty, so the settings' description is returned.
                Assert.Equal(settings.Description, service.GetShippingDescription());

                // Cyprus is seeded disabled and is refused, and the costs that follow match the
                // Greek zone's 3 and 60 figures.
                Assert.False(service.isAllowedCountry(cyprus));
                Assert.Equal(3m, service.GetShippingCost(10m));
                Assert.Equal(0m, service.GetShippingCost(70m));
                return Task.CompletedTask;
            });
        }

        [Fact]
        public async Task FixedRate_LeavesFreeShippingItemsOutOfTheSubtotal()
        {
            await using var host = new BoxNowHost();

            // Cart: 2 x 20 plus a free-shipping 2 x 15; 40 is under the free threshold of 60, 70 would not be.
            var answer = await host.CreateClient().GetFromJsonAsync<ShippingAnswer>("/Checkout/ShippingMethod");

            // A rate of 3 instead of 0 shows the free-shipping line was left out of the subtotal
            // compared with the threshold.
            Assert.Equal(3m, answer.FixedRate);
        }

        [Fact]
        public async Task WidgetScript_ZoneScriptElseDefault()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            const string fallback = "https://widget-cdn.boxnow.gr/map-widget/client/v4.js";

            // The Cyprus zone's own script is served even though that zone is seeded disabled.
            Assert.Contains("widget-cdn.boxnow.cy/map-widget/client/v5.js", await client.GetStringAsync($"/BoxNow/GetWidgetScriptByCountry?countryId={await host.CountryIdAsync("CY")}"));
            // A fresh host has no German zone and id 0 matches no country, so both get the default
            // script.
            Assert.Contains(fallback, await client.GetStringAsync($"/BoxNow/GetWidgetScriptByCountry?countryId={await host.CountryIdAsync("DE")}"));
            Assert.Contains(fallback, await client.GetStringAsync("/BoxNow/GetWidgetScriptByCountry?countryId=0"));
        }

        [Fact]
        public async Task SetBoxnowLocker_StoresLockerOnCustomer_EmptyBodyIs400()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();

            var response = await client.PostAsync("/setboxnowlocker", Json("{\"locker_id\":\"4\",\"locker_name\":\"Syntagma\",\"locker_address\":\"Ermou 1\"}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The customer attribute keeps the locker as JSON text, hence the substring check on
            // its id field.
            Assert.Contains("\"locker_id\":\"4\"", await host.CustomerAttributeAsync<string>("CurrentLocker"));
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/setboxnowlocker", Json(""))).StatusCode);
        }

        [Fact]
        public async Task OrderPlaced_BoxNowOrderGetsLockerNoteAndClearsLocker_OtherOrdersUntouched()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            const string locker = "{\"locker_id\":\"4\",\"locker_name\":\"Syntagma\",\"locker_address\":\"Ermou 1\"}";

            await client.PostAsync("/setboxnowlocker", Json(locker));
            // Placing an order with the plug-in's shipping option writes a single order note built
            // from the locker's id, name and address, then removes the CurrentLocker attribute.
            var boxNowOrder = await host.PlaceOrderAsync(client, "BoxNow");

            Assert.Equal("BoxNow Locker ID:|4|Syntagma , Διέυθυνση παραλαβής:Ermou 1", Assert.Single(await host.NotesAsync(boxNowOrder)).Note);
            Assert.Null(await host.CustomerAttributeAsync<string>("CurrentLocker"));

            // The locker must be posted again because the first order cleared it.
            await client.PostAsync("/setboxnowlocker", Json(locker));
            var groundOrder = await host.PlaceOrderAsync(client, "Ground");

            // An order with another shipping option gets no note and leaves the stored locker in
            // place.
            Assert.Empty(await host.NotesAsync(groundOrder));
            Assert.NotNull(await host.CustomerAttributeAsync<string>("CurrentLocker"));
        }

        [Fact]
        public async Task PaymentMethods_WithBoxNow_CodDroppedWhenZoneCodOff_RenamedWhenOn()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // Chooses the plug-in's shipping option and preselects a non-COD method for store 1;
            // the Greek zone's COD flag is still off, so COD has to vanish from both payment
            // endpoints.
            await host.ChooseShippingAsync("BoxNow");
            await host.SaveCustomerAttributeAsync(NopCustomerDefaults.SelectedPaymentMethodAttribute, "Payments.CheckMoneyOrder", 1);

            var page = await client.GetStringAsync("/Checkout/PaymentMethod");
            Assert.DoesNotContain("Payments.CashOnDelivery", page);
            // Collects the value of every input marked data-selected, showing that the preselected
            // method survives the COD filtering and that no other method is marked.
            var selected = Regex.Matches(page, "value=\"([^\"]+)\"[^>]*data-selected=\"true\"").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "Payments.CheckMoneyOrder" }, selected);
            // The one-page checkout endpoint is filtered the same way, while other methods such as
            // Manual remain.
            var onePage = await client.GetStringAsync("/RealOnePageCheckout/GetPaymentMethods");
            Assert.Contains("Payments.Manual", onePage);
            Assert.DoesNotContain("Payments.CashOnDelivery", onePage);

            // Turning COD on for the zone that governs this customer brings COD back on both
            // endpoints under a new display name.
            await host.InScope(async s =>
            {
                var zones = s.GetRequiredService<IShippingZoneService>();
                var zone = await zones.GetByCountryAsync(await host.CountryIdAsync("GR"));
                zone.EnableCodPayment = true;
                await zones.UpdateAsync(zone);
            });
            page = await client.GetStringAsync("/Checkout/PaymentMethod");
            Assert.Contains("value=\"Payments.CashOnDelivery\"", page);
            Assert.Contains("BOX NOW PAY ON THE GO!", page);
            onePage = await client.GetStringAsync("/RealOnePageCheckout/GetPaymentMethods");
            // In the one-page JSON the new label follows the system name inside the same payment
            // method object.
            Assert.Contains("\"paymentMethodSystemName\":\"Payments.CashOnDelivery\",\"name\":\"BOX NOW PAY ON THE GO!\"", onePage);
        }

        [Fact]
        public async Task PaymentMethods_InASecondStore_ReadThatStoresShippingChoice()
        {
            await using var host = new BoxNowHost();
            var store = new Store { Url = "http://shop2.example/" };
            await host.InScope(s => s.GetRequiredService<IRepository<Store>>().InsertAsync(store));
            // The insert fills in store.Id, and the shipping choice is saved only for that second
            // store, so the plug-in has to read the attribute for the current store and not for
            // store 1.
            await host.SaveCustomerAttributeAsync(NopCustomerDefaults.SelectedShippingOptionAttribute, new ShippingOption { Name = "BoxNow", Rate = 3 }, store.Id);
            // The base address decides which store the host resolves for each request from this
            // client.
            var secondStore = host.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri(store.Url) });

            Assert.DoesNotContain("Payments.CashOnDelivery", await secondStore.GetStringAsync("/Checkout/PaymentMethod"));
            Assert.DoesNotContain("Payments.CashOnDelivery", await secondStore.GetStringAsync("/RealOnePageCheckout/GetPaymentMethods"));
            // The default client is on the first store, where this test saved no shipping choice,
            // so COD is still listed there.
            Assert.Contains("Payments.CashOnDelivery", await host.CreateClient().GetStringAsync("/Checkout/PaymentMethod"));
        }
    }
}
