/*
 * Books, labels and cancels deliveries through the plug-in's admin endpoints, with the plug-in
 * pointed at the Url of a Courier object that each test creates and disposes.
 * ConfiguredClientAsync has to run first: it saves the courier URL and credentials through the
 * configure page and returns a client that sends the antiforgery header later POSTs need. Each
 * test then places an order, adds shipments and calls CreateDeliveryAsync, and checks the JSON
 * reply, the order notes and the label file written under the web root.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Media;
using Xunit;

namespace Nop.Plugin.Shipping.BoxNow.Tests
{
    /// <summary>
    /// Jobs 16 and 17: deliveries booked, labelled and cancelled with the courier stand-in. Each
    /// test has its own courier, since every fresh database numbers its orders from 1 again.
    /// </summary>
    public class DeliveryTests
    {
        /// <summary>
        /// Points the plug-in at the courier stand-in through the configure page; the client then
        /// sends the page's antiforgery token with every request, as the shipment widget does.
        /// </summary>
        private static async Task<HttpClient> ConfiguredClientAsync(BoxNowHost host, Courier courier)
        {
            var client = host.CreateClient();
            var token = await BoxNowHost.AntiforgeryTokenAsync(client);
            // Later POSTs pass only because of this header; the fresh clients below send none and
            // get 400.
            client.DefaultRequestHeaders.Add("RequestVerificationToken", token);
            // The form repeats the configure page's fields: credentials from Courier, its URL as
            // ApiUrl, cost 3 and free threshold 60, sandbox on, COD hidden, and warehouse location
            // 2, the same value the delivery calls send as locationId.
            var form = new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["Clientid"] = Courier.ClientId,
                ["ClientSecret"] = Courier.ClientSecret, ["ApiUrl"] = courier.Url, ["ShippingCost"] = "3", ["FreeShipping"] = "60",
                ["SandBox"] = "true", ["HidePayments"] = "Payments.CashOnDelivery", ["WareHouseLocationString"] = "2"
            };
            (await client.PostAsync("/Admin/BoxNow/Configure", new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
            return client;
        }

        private static async Task<JsonElement> CreateDeliveryAsync(HttpClient client, int order, int shipment)
        {
            // Sends no body and puts every input in the query string; compartment 1, location 2
            // and locker 4 are fixed, so only the order and the shipment change between calls.
            var response = await client.PostAsync($"/CreateDelivery?orderId={order}&compartmentSize=1&locationId=2&shippmentId={shipment}&lockerId=4", null);
            // Read as untyped JSON: the tests always read success, and then parcel after a booking
            // or err after a refusal.
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        [Fact]
        public async Task CreateDelivery_BooksParcel_SavesAndServesLabel_WritesNotes_ReusesAndRenewsToken_MapsCourierErrors()
        {
            using var courier = new Courier();
            await using var host = new BoxNowHost();
            var client = await ConfiguredClientAsync(host, courier);
            var order = await host.PlaceOrderAsync(client, "BoxNow");
            var shipment = await host.AddShipmentAsync(client, order);
            var query = $"/CreateDelivery?orderId={order}&compartmentSize=1&locationId=2&shippmentId={shipment}&lockerId=4";

            // A GET to the same URL is refused, and a POST without the antiforgery header gets
            // 400; the empty note list shows neither call wrote anything.
            Assert.False((await client.GetAsync(query)).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await host.CreateClient().PostAsync(query, null)).StatusCode);
            Assert.Empty(await host.NotesAsync(order));

            var answer = await CreateDeliveryAsync(client, order, shipment);

            Assert.True(answer.GetProperty("success").GetBoolean());
            var parcel = answer.GetProperty("parcel").GetString();
            var notes = await host.NotesAsync(order);
            // A successful booking writes two notes: one with the tracking number between pipes,
            // and a label note naming the shipment and carrying the download id.
            Assert.Contains(notes, n => n.Note == $"Δημιουργήθηκε νέα αποστολή BoxNow με Tracking Number |{parcel}|");
            var labelNote = Assert.Single(notes, n => n.Note == $"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{shipment}");
            var download = await host.InScope(s => s.GetRequiredService<IDownloadService>().GetDownloadByIdAsync(labelNote.DownloadId));
            // The label is also saved as boxnow_{parcel}.pdf under files/exportimport in the web
            // root.
            var file = Path.Combine(host.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "files", "exportimport", $"boxnow_{parcel}.pdf");
            Assert.StartsWith("%PDF", File.ReadAllText(file));
            // Keeping only the path and query sends the request to the test host; the served file
            // is a PDF that contains the parcel number.
            var served = await client.GetAsync(new Uri(download.DownloadUrl).PathAndQuery);
            Assert.Equal("application/pdf", served.Content.Headers.ContentType?.MediaType);
            Assert.Contains(parcel, await served.Content.ReadAsStringAsync());
            // Removing the file stops labels piling up in the web root across tests.
            File.Delete(file);

            var token = (await host.SettingsAsync()).AccessToken;
            Assert.False(string.IsNullOrEmpty(token));
            // A new shipment is booked while the token is still fresh, and the saved access token
            // stays the same.
            Assert.True((await CreateDeliveryAsync(client, order, await host.AddShipmentAsync(client, order))).GetProperty("success").GetBoolean());
            Assert.Equal(token, (await host.SettingsAsync()).AccessToken);
            // Backdating TokenCreated by two hours puts it past the token's lifetime, so the next
            // booking fetches a new token.
            await host.SaveSettingsAsync(s => s.TokenCreated = DateTime.UtcNow.AddHours(-2));
            Assert.True((await CreateDeliveryAsync(client, order, await host.AddShipmentAsync(client, order))).GetProperty("success").GetBoolean());
            Assert.NotEqual(token, (await host.SettingsAsync()).AccessToken);

            // Booking the first shipment again returns success false with the courier's error
            // mapped to a message in err.
            var duplicate = await CreateDeliveryAsync(client, order, shipment);
            Assert.False(duplicate.GetProperty("success").GetBoolean());
            Assert.StartsWith("Σύγκρουση αριθμού παραγγελίας.", duplicate.GetProperty("err").GetString());

            await host.InScope(async s =>
            {
                var addresses = s.GetRequiredService<IRepository<Address>>();
                // Every address with the seeded phone gets a malformed number, so the next booking
                // is refused with the phone error message.
                foreach (var address in await addresses.GetAllAsync(q => q.Where(a => a.PhoneNumber == "6912345678")))
                {
                    address.PhoneNumber = "69-12";
                    await addresses.UpdateAsync(address);
                }
            });
            var badPhone = await CreateDeliveryAsync(client, order, await host.AddShipmentAsync(client, order));
            Assert.StartsWith("Μη έγκυρος αριθμός τηλεφώνου.", badPhone.GetProperty("err").GetString());
        }

        [Fact]
        public async Task CancelDelivery_CancelsTrackedParcel_RemovesLabelNote_SecondCancelIsP420()
        {
            using var courier = new Courier();
            await using var host = new BoxNowHost();
            var client = await ConfiguredClientAsync(host, courier);
            var order = await host.PlaceOrderAsync(client, "BoxNow");
            var shipment = await host.AddShipmentAsync(client, order);
            var parcel = (await CreateDeliveryAsync(client, order, shipment)).GetProperty("parcel").GetString();
            // Saves the parcel number as the shipment's tracking number through the admin order
            // action; cancelling takes only the shipment id, so the parcel has to come from what
            // the shipment stores.
            await client.PostAsync($"/Admin/Order/SetTrackingNumber/{shipment}", new FormUrlEncodedContent(new Dictionary<string, string> { ["trackingNumber"] = parcel }));
            // The same guards as for booking: GET is refused, and a POST without the token gets
            // 400.
            Assert.False((await client.GetAsync($"/CancelDelivery?shippmentId={shipment}")).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await host.CreateClient().PostAsync($"/CancelDelivery?shippmentId={shipment}", null)).StatusCode);

            // A successful cancel answers with the JSON string ok and removes the label note from
            // the order.
            Assert.Equal("ok", await client.PostAsync($"/CancelDelivery?shippmentId={shipment}", null).Result.Content.ReadFromJsonAsync<string>());
            Assert.DoesNotContain(await host.NotesAsync(order), n => n.Note.StartsWith("Το PDF ετικέτας"));

            // Cancelling the same parcel again returns the courier's refusal text instead of ok.
            var again = await (await client.PostAsync($"/CancelDelivery?shippmentId={shipment}", null)).Content.ReadFromJsonAsync<string>();
            Assert.StartsWith("Το δέμα δεν είναι έτοιμο για ακύρωση.", again);
        }

        [Fact]
        public async Task CreateDelivery_CodOrderInTwoShipments_EachCollectsItsShareOfTheTotal()
        {
            using var courier = new Courier();
            await using var host = new BoxNowHost();
            var client = await ConfiguredClientAsync(host, courier);
            // Book 2 x 20 and mug 2 x 15 with a rate of 3: 73.00 to collect in all.
            var order = await host.PlaceOrderAsync(client, "BoxNow", "Payments.CashOnDelivery");
            // Both shipments start out with the order's items.
            var books = await host.AddShipmentAsync(client, order);
            var mugs = await host.AddShipmentAsync(client, order);
            await host.InScope(async s =>
            {
                var items = s.GetRequiredService<IRepository<ShipmentItem>>();
                // Items sorted by id: removing the last line of the first shipment and the first
                // line of the second leaves one line in each.
                var all = await items.GetAllAsync(q => q.OrderBy(i => i.Id));
                await items.DeleteAsync(all.Last(i => i.ShipmentId == books));
                await items.DeleteAsync(all.First(i => i.ShipmentId == mugs));
            });

            var labels = new List<string>();
            foreach (var shipment in new[] { books, mugs })
            {
                var parcel = (await CreateDeliveryAsync(client, order, shipment)).GetProperty("parcel").GetString();
                var file = Path.Combine(host.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "files", "exportimport", $"boxnow_{parcel}.pdf");
                labels.Add(File.ReadAllText(file));
                File.Delete(file);
            }

            // The amounts split the 73.00 total in proportion to each shipment's subtotal: 40 of
            // 70 gives 41.714, which is 41.71, and 30 of 70 gives 31.286, which is 31.29, adding
            // up to 73.00.
            Assert.Contains("collect 41.71", labels[0]);
            Assert.Contains("collect 31.29", labels[1]);
        }
    }
}
