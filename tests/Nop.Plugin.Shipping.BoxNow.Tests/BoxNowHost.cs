/*
 * Runs the host web app in-process for tests, each instance on a fresh SQLite file unless a path
 * is given. The notification service is swapped for one that records messages. Helpers read and
 * change data through short-lived DI scopes or drive the checkout and admin endpoints over HTTP.
 * Courier launches the separate courier API as a child process on a free loopback port and waits
 * until it answers. Test parallelization is turned off for the whole assembly, so hosts and
 * courier processes run one test at a time.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nop.Plugin.Shipping.BoxNow.Tests
{
    /// <summary>
    /// The host stand-in run in-process on its own temporary SQLite database.
    /// </summary>
    public class BoxNowHost : WebApplicationFactory<Program>
    {
        /// <summary>
        /// True only when the host chose its own database path. DisposeAsync then deletes only a
        /// file it created and leaves a caller-supplied database in place.
        /// </summary>
        private readonly bool _ownsDatabase;

        public BoxNowHost(string databasePath = null)
        {
            _ownsDatabase = databasePath == null;
            // A new GUID gives each host without a given path its own database file, so one test's
            // orders and settings stay out of another's.
            DatabasePath = databasePath ?? Path.Combine(Path.GetTempPath(), $"boxnow-tests-{Guid.NewGuid():N}.db");
        }

        public string DatabasePath { get; }

        /// <summary>
        /// Collects the success and error messages passed to the replacement notification service,
        /// in the order they arrive.
        /// </summary>
        public List<string> Notifications { get; } = new();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // With pooling off, the SQLite file is released when each connection closes, which
            // lets DisposeAsync delete it afterwards.
            builder.UseSetting("ConnectionStrings:Default", $"Data Source={DatabasePath};Pooling=False");
            // ConfigureTestServices runs after the app's own registrations, so this singleton
            // replaces the app's notification service.
            builder.ConfigureTestServices(services => services.AddSingleton<INotificationService>(new RecordingNotifications(Notifications)));
        }

        public async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> action)
        {
            // The scope is disposed once the awaited action ends, so a returned value must not
            // keep using scoped services.
            using var scope = Services.CreateScope();
            return await action(scope.ServiceProvider);
        }

        /// <summary>
        /// Reuses the generic overload by returning a dummy 0 after the action completes.
        /// </summary>
        public Task InScope(Func<IServiceProvider, Task> action) => InScope(async s => { await action(s); return 0; });

        public Task<BoxNowSettings> SettingsAsync() => InScope(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<BoxNowSettings>());

        /// <summary>
        /// Loads, edits and saves within one scope, so the change is written through the same
        /// settings service the app uses.
        /// </summary>
        public Task SaveSettingsAsync(Action<BoxNowSettings> change) => InScope(async s =>
        {
            var settingService = s.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<BoxNowSettings>();
            change(settings);
            await settingService.SaveSettingAsync(settings);
        });

        public Task<int> CountryIdAsync(string iso) =>
            InScope(async s => (await s.GetRequiredService<ICountryService>().GetCountryByTwoLetterIsoCodeAsync(iso)).Id);

        public Task SaveCustomerAttributeAsync<T>(string key, T value, int storeId = 0) => InScope(async s =>
        {
            var customer = await s.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
            await s.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(customer, key, value, storeId);
        });

        public Task<T> CustomerAttributeAsync<T>(string key, int storeId = 0) => InScope(async s =>
        {
            var customer = await s.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
            return await s.GetRequiredService<IGenericAttributeService>().GetAttributeAsync<T>(customer, key, storeId);
        });

        /// <summary>
        /// Stores the chosen option for store 1 with a fixed rate of 3 before PlaceOrderAsync
        /// confirms checkout.
        /// </summary>
        public Task ChooseShippingAsync(string name) =>
            SaveCustomerAttributeAsync(NopCustomerDefaults.SelectedShippingOptionAttribute, new ShippingOption { Name = name, Rate = 3 }, 1);

        /// <summary>
        /// Places an order through the host's checkout with the given shipping option chosen.
        /// </summary>
        public async Task<int> PlaceOrderAsync(HttpClient client, string shippingMethod, string paymentMethod = "Payments.Manual")
        {
            await ChooseShippingAsync(shippingMethod);
            var response = await client.PostAsync($"/Checkout/Confirm?paymentMethod={paymentMethod}", null);
            response.EnsureSuccessStatusCode();
            // The confirm endpoint replies with JSON holding orderId. A reply without that key
            // throws KeyNotFoundException.
            return (await response.Content.ReadFromJsonAsync<Dictionary<string, int>>())["orderId"];
        }

        public async Task<int> AddShipmentAsync(HttpClient client, int orderId)
        {
            var response = await client.PostAsync($"/Admin/Order/AddShipment?orderId={orderId}", null);
            response.EnsureSuccessStatusCode();
            // Same reply shape as checkout, read here for shipmentId.
            return (await response.Content.ReadFromJsonAsync<Dictionary<string, int>>())["shipmentId"];
        }

        public Task<IList<OrderNote>> NotesAsync(int orderId) => InScope(s => s.GetRequiredService<IOrderService>().GetOrderNotesByOrderIdAsync(orderId));

        /// <summary>
        /// Loads the configure page, which sets the antiforgery cookie, and returns its form token.
        /// </summary>
        public static async Task<string> AntiforgeryTokenAsync(HttpClient client)
        {
            var page = await client.GetStringAsync("/Admin/BoxNow/Configure");
            // Takes the first hidden token input. If nothing matches, Groups[1].Value is an empty
            // string, and later posts carry an empty token.
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        public override async ValueTask DisposeAsync()
        {
            // Base disposal stops the server first, so the database file is no longer in use when
            // it is deleted.
            await base.DisposeAsync();
            if (_ownsDatabase)
                File.Delete(DatabasePath);
        }

        private class RecordingNotifications : INotificationService
        {
            private readonly List<string> _messages;

            public RecordingNotifications(List<string> messages) => _messages = messages;

            /// <summary>
            /// The encode flag is ignored, and messages are stored exactly as given.
            /// </summary>
            public void SuccessNotification(string message, bool encode = true) => _messages.Add(message);

            public void ErrorNotification(string message, bool encode = true) => _messages.Add(message);
        }
    }

    /// <summary>
    /// The courier stand-in (stubs/BoxNowApi) started on a free 127.0.0.1 port.
    /// </summary>
    public sealed class Courier : IDisposable
    {
        public const string ClientId = "boxnow-demo-client";
        public const string ClientSecret = "boxnow-demo-secret";

        private readonly Process _process;

        public Courier()
        {
            // Port 0 lets the OS pick a free port. The listener stops straight away so the child
            // process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the one holding the solution file. If no
            // folder has it, root eventually becomes null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "Nop.Plugin.Shipping.BoxNow.sln")))
                root = Path.GetDirectoryName(root);
            var project = Path.Combine(root, "stubs", "BoxNowApi");
            // Picks the most recently written BoxNowApi.dll under any bin subfolder, so the
            // last-built configuration wins. First throws if nothing was built.
            var assembly = Directory.GetFiles(Path.Combine(project, "bin"), "BoxNowApi.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{assembly}\" --urls {Url} --Logging:LogLevel:Default=Warning") { WorkingDirectory = project });

            using var client = new HttpClient();
            // Polls every 200 ms until any HTTP response arrives, error statuses included.
            // Connection failures are retried for attempts 0 to 149, about 30 seconds in all, and
            // the 151st failure escapes the constructor.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    client.GetAsync(Url).GetAwaiter().GetResult();
                    return;
                }
                catch (HttpRequestException) when (attempt < 150)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree started under dotnet before the handle is
            // released.
            _process.Kill(true);
            _process.Dispose();
        }
    }
}
