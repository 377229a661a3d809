/*
 * Drives the plug-in's admin endpoints end to end through an in-process BoxNowHost. Every test
 * that needs a host builds its own host and client, so database rows and recorded notifications
 * never carry over between tests. Orders and shipments are created through the host's checkout and
 * admin endpoints. Settings and zones are read back through scoped services, and responses are
 * checked by status code, returned JSON or markup fragments. Form posts carry an antiforgery token
 * scraped from the configure page, and JSON posts send that token in a header. The last test calls
 * the box calculator directly, without a host.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services.Media;
using Nop.Services.Orders;
using Xunit;

namespace Nop.Plugin.Shipping.BoxNow.Tests
{
    /// <summary>
    /// Jobs 6-9, 14, 15 and 19: the admin pages and the box calculator.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// Turns the name/value pairs into a URL-encoded form body in the given order; repeated
        /// names are sent as separate fields.
        /// </summary>
        private static Task<HttpResponseMessage> PostFormAsync(HttpClient client, string url, params (string, string)[] fields) =>
            client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        /// <summary>
        /// A JSON body has no form field to hold the antiforgery token, so it goes in the
        /// RequestVerificationToken header instead.
        /// </summary>
        private static Task<HttpResponseMessage> PostJsonAsync(HttpClient client, string url, string token, object body)
        {
            // A null body becomes an empty string rather than the JSON literal null. This lets the
            // delete calls send nothing but their query-string id, and lets the last Ajax check
            // expect a 400 for a missing model.
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body == null ? "" : JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
            };
            request.Headers.Add("RequestVerificationToken", token);
            return client.SendAsync(request);
        }

        [Fact]
        public async Task ShipmentPage_ShowsTrackingUrlForTheTrackingNumber()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // A shipment needs an existing order, so an order is placed first with the BoxNow
            // shipping option and its id is handed on.
            var shipment = await host.AddShipmentAsync(client, await host.PlaceOrderAsync(client, "BoxNow"));

            // No antiforgery field is posted here. The returned page is expected to build the
            // tracking link from the posted number.
            var response = await PostFormAsync(client, $"/Admin/Order/SetTrackingNumber/{shipment}", ("trackingNumber", "8000000123"));

            Assert.Contains("https://dev.boxnow.gr/?track=8000000123", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ConfigurePage_ShowsInstalledLabels_CountriesAndZones()
        {
            await using var host = new BoxNowHost();

            // Loading the page is enough. The asserts look for labels and headers in the installed
            // locale texts, Greece and Cyprus as table cells, Germany as a dropdown option, and
            // the default API address as an input value.
            var page = await host.CreateClient().GetStringAsync("/Admin/BoxNow/Configure");

            Assert.Contains(">Client id</label>", page);
            Assert.Contains(">Κωδικός Ενεργοποίησης</label>", page);
            Assert.Contains("<th>Όριο Δωρεάν Αποστολής</th>", page);
            Assert.Contains("<td>Greece</td>", page);
            Assert.Contains("<td>Cyprus</td>", page);
            Assert.Contains(">Germany</option>", page);
            Assert.Contains("value=\"https://api-stage.boxnow.gr\"", page);
        }

        [Fact]
        public async Task SaveSettings_KeepsTokenForSameCredentials_ResetsItForNew_AndReportsLicence()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // Seeds a cached token with a current creation time, so the test can see whether a
            // later save keeps it or clears it.
            await host.SaveSettingsAsync(s => { s.AccessToken = "cached"; s.TokenCreated = DateTime.UtcNow; });
            (string, string)[] Form(string clientId) => new[]
            {
                ("__RequestVerificationToken", BoxNowHost.AntiforgeryTokenAsync(client).Result), ("Clientid", clientId), ("ClientSecret", ""),
                ("ApiUrl", "https://api-stage.boxnow.gr"), ("ShippingCost", "3"), ("FreeShipping", "60"), ("SandBox", "true"),
                ("HidePayments", "Payments.CashOnDelivery"), ("ActivationCode", "1234-5678-9ABC"), ("Description", "d")
            };

            // Each call to Form loads the configure page again for a fresh antiforgery token,
            // blocking on .Result because the array initializer cannot await. The first save sends
            // an empty client id. It must keep the cached token, store the activation code and
            // record the licence message.
            Assert.Equal(HttpStatusCode.OK, (await PostFormAsync(client, "/Admin/BoxNow/Configure", Form(""))).StatusCode);
            var settings = await host.SettingsAsync();
            Assert.Equal("cached", settings.AccessToken);
            Assert.Equal("1234-5678-9ABC", settings.ActivationCode);
            Assert.Contains("Sorry but we have a problem with the licence", host.Notifications);

            // Saving with a different client id must clear the cached token to an empty string.
            await PostFormAsync(client, "/Admin/BoxNow/Configure", Form("new-client"));
            settings = await host.SettingsAsync();
            Assert.Equal("new-client", settings.Clientid);
            Assert.Equal(string.Empty, settings.AccessToken);
        }

        [Fact]
        public async Task ZoneForms_AddEnabledZone_AndDelete()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // Germany is looked up by ISO code because its id comes from the seeded database.
            var germany = await host.CountryIdAsync("DE");

            // Zone fields bind under the NewZone. prefix. No Enabled field is posted, yet the zone
            // is expected to come out enabled.
            await PostFormAsync(client, "/Admin/BoxNow/AddShippingZone", ("__RequestVerificationToken", await BoxNowHost.AntiforgeryTokenAsync(client)),
                ("NewZone.Country", germany.ToString()), ("NewZone.ShippingCost", "5"), ("NewZone.FreeDeliveryThreshold", "40"), ("NewZone.EnableCodPayment", "true"));
            var zone = await host.InScope(s => s.GetRequiredService<IShippingZoneService>().GetByCountryAsync(germany));
            Assert.True(zone.Enabled);
            Assert.True(zone.EnableCodPayment);
            Assert.Equal(5m, zone.ShippingCost);

            // The response page must no longer list Germany in a table cell, and the service must
            // no longer find the row.
            var page = await (await PostFormAsync(client, "/Admin/BoxNow/DeleteShippingZone",
                ("__RequestVerificationToken", await BoxNowHost.AntiforgeryTokenAsync(client)), ("id", zone.Id.ToString()))).Content.ReadAsStringAsync();
            Assert.DoesNotContain("<td>Germany</td>", page);
            Assert.Null(await host.InScope(s => s.GetRequiredService<IShippingZoneService>().GetByIdAsync(zone.Id)));
        }

        [Fact]
        public async Task ZoneAjax_CreateKeepsDisabled_UpdateReadDelete_404And400()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            var token = await BoxNowHost.AntiforgeryTokenAsync(client);
            // Italy is inserted straight into the repository so the test has a country with no
            // zone. Its generated id is carried out of the scope.
            var italy = await host.InScope(async s =>
            {
                var country = new Country { Name = "Italy", TwoLetterIsoCode = "IT", Published = true };
                await s.GetRequiredService<IRepository<Country>>().InsertAsync(country);
                return country.Id;
            });
            // Opens a new scope on each call, so every read reflects the writes made by the
            // requests in between.
            var zones = () => host.InScope(s => s.GetRequiredService<IShippingZoneService>().GetByCountryAsync(italy));

            // Without an id, the Ajax action creates a zone. Unlike the form action, it keeps the
            // posted enabled=false.
            Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync(client, "/Admin/BoxNow/AddShippingZoneAjax", token,
                new { country = italy, shippingCost = 8m, enabled = false, description = "Italia" })).StatusCode);
            var zone = await zones();
            Assert.False(zone.Enabled);
            Assert.Equal(8m, zone.ShippingCost);

            // Posting an existing id updates that zone instead of adding one. Description is left
            // out, so the read-back expects an empty string.
            await PostJsonAsync(client, "/Admin/BoxNow/AddShippingZoneAjax", token,
                new { id = zone.Id, country = italy, shippingCost = 9m, freeDeliveryThreshold = 90m, enabled = true, widgetScript = "https://example.test/w.js" });
            // The read returns camel-case JSON that includes the country name resolved from the
            // country id.
            var read = await client.GetFromJsonAsync<JsonElement>($"/Admin/BoxNow/GetShippingZoneAjax?id={zone.Id}");
            Assert.Equal("Italy", read.GetProperty("countryName").GetString());
            Assert.Equal(9m, read.GetProperty("shippingCost").GetDecimal());
            Assert.True(read.GetProperty("enabled").GetBoolean());
            Assert.Equal("", read.GetProperty("description").GetString());

            Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync(client, $"/Admin/BoxNow/DeleteShippingZoneAjax?id={zone.Id}", token, null)).StatusCode);
            Assert.Null(await zones());
            // After the delete, deleting or reading the same id again must give 404. Updating an
            // unknown id also gives 404, while a bodiless post gives 400.
            Assert.Equal(HttpStatusCode.NotFound, (await PostJsonAsync(client, $"/Admin/BoxNow/DeleteShippingZoneAjax?id={zone.Id}", token, null)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Admin/BoxNow/GetShippingZoneAjax?id={zone.Id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await PostJsonAsync(client, "/Admin/BoxNow/AddShippingZoneAjax", token, new { id = 999, country = italy })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostJsonAsync(client, "/Admin/BoxNow/AddShippingZoneAjax", token, null)).StatusCode);
        }

        [Fact]
        public async Task ShipmentWidget_ShowsWhatTheOrderHas()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // Places an order with the given shipping method, adds a shipment to it, and returns
            // both ids together with the shipment details page.
            async Task<(int order, int shipment, string page)> ShipAsync(string method)
            {
                var order = await host.PlaceOrderAsync(client, method);
                var shipment = await host.AddShipmentAsync(client, order);
                return (order, shipment, await client.GetStringAsync($"/Admin/Order/ShipmentDetails/{shipment}"));
            }

            // A shipment from an order shipped another way must get no widget markup at all.
            Assert.DoesNotContain("boxnow-shipment", (await ShipAsync("Ground")).page);

            var noLocker = await ShipAsync("BoxNow");
            // With no locker chosen, the widget still renders, and its locker field for that
            // shipment holds 0.
            Assert.Contains($"id=\"boxnow-locker-{noLocker.shipment}\" value=\"0\"", noLocker.page);

            // Stores locker 77 for the current visitor through the public endpoint. It must happen
            // before ShipAsync so that the next order picks it up.
            await client.PostAsync("/setboxnowlocker", new StringContent("{\"locker_id\":\"77\",\"locker_name\":\"L\",\"locker_address\":\"A\"}", Encoding.UTF8, "application/json"));
            var withLocker = await ShipAsync("BoxNow");
            Assert.Contains($"id=\"boxnow-locker-{withLocker.shipment}\" value=\"77\"", withLocker.page);

            await host.InScope(async s =>
            {
                // Attaches a label as a download plus an order note whose text ends with the
                // shipment id. The widget is expected to match the note by that text and link the
                // download URL.
                var download = new Download { DownloadGuid = Guid.NewGuid(), UseDownloadUrl = true, DownloadUrl = "http://localhost/files/exportimport/boxnow_1.pdf" };
                await s.GetRequiredService<IDownloadService>().InsertDownloadAsync(download);
                await s.GetRequiredService<IOrderService>().InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = withLocker.order, DownloadId = download.Id, Note = $"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{withLocker.shipment}"
                });
            });
            // Once a label exists, the page must show the label link and a cancel link for this
            // shipment, and must drop the create control.
            var labelled = await client.GetStringAsync($"/Admin/Order/ShipmentDetails/{withLocker.shipment}");
            Assert.Contains("href=\"http://localhost/files/exportimport/boxnow_1.pdf\"", labelled);
            Assert.Contains($"/CancelDelivery?shippmentId={withLocker.shipment}", labelled);
            Assert.DoesNotContain("boxnow-create", labelled);
        }

        [Fact]
        public async Task SetOrderLocker_ReplacesLockerNote_400And404()
        {
            await using var host = new BoxNowHost();
            var client = host.CreateClient();
            // Choosing a locker before checkout gives the order a first locker note, which the
            // admin call must then replace.
            await client.PostAsync("/setboxnowlocker", new StringContent("{\"locker_id\":\"4\",\"locker_name\":\"L\",\"locker_address\":\"A\"}", Encoding.UTF8, "application/json"));
            var order = await host.PlaceOrderAsync(client, "BoxNow");
            var locker = new { locker_id = "9", locker_name = "Omonia", locker_address = "Athinas 2" };

            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/Admin/BoxNow/SetOrderLocker?orderId={order}", locker)).StatusCode);
            // The note keeps the ID:|id|name layout. Single proves the checkout note was replaced
            // rather than joined by a second note.
            Assert.Equal("BoxNow Locker ID:|9|Omonia , Διέυθυνση παραλαβής:Athinas 2", Assert.Single(await host.NotesAsync(order)).Note);

            // Order id 0 is rejected as a bad request, while a well-formed but unknown id gives
            // 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Admin/BoxNow/SetOrderLocker?orderId=0", locker)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/Admin/BoxNow/SetOrderLocker?orderId=999", locker)).StatusCode);
        }

        [Fact]
        public void BoxCalculator_SmallestBoxHoldingAllItemsTurnedAsNeeded()
        {
            // Each item is a name and three sides. The cube and the 50x40x5 item fit the first box
            // once turned, the two 40x50 slabs stacked 5 and 6 thick need the box named in the
            // third case, and the 100-long pole fits no box.
            Assert.Equal("Μικρό", BoxCalculator.CalculateBoxes(new() { new BoxItem("cube", 5, 5, 5) }));
            Assert.Equal("Μικρό", BoxCalculator.CalculateBoxes(new() { new BoxItem("standing", 50, 40, 5) }));
            Assert.Equal("Μεσαίο", BoxCalculator.CalculateBoxes(new() { new BoxItem("a", 5, 40, 50), new BoxItem("b", 6, 40, 50) }));
            Assert.Equal("κανένα διαθέσιμο κουτί", BoxCalculator.CalculateBoxes(new() { new BoxItem("pole", 5, 5, 100) }));
        }
    }
}
