// Stand-in for the shop platform's plug-in manager: reads each Plugins/*/plugin.json, loads the
// plug-in's assembly, registers its parts, installs it once (installation migrations, then
// InstallAsync) and runs its update migrations at every start.
using System.Reflection;
using System.Text.Json;
using FluentMigrator;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace Nop.Web
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FileName { get; set; }
        public Assembly Assembly { get; set; }
        public Type PluginType { get; set; }
    }

    /// <summary>
    /// The host's record of installed plug-ins.
    /// </summary>
    public class PluginsSettings : ISettings
    {
        public List<string> InstalledPlugins { get; set; } = new();
    }

    public static class Plugins
    {
        public static List<PluginDescriptor> Load(string contentRoot)
        {
            var descriptors = new List<PluginDescriptor>();
            var folder = Path.Combine(contentRoot, "Plugins");
            if (!Directory.Exists(folder))
                return descriptors;
            foreach (var file in Directory.GetFiles(folder, "plugin.json", SearchOption.AllDirectories))
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                descriptor.Assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
                descriptor.PluginType = descriptor.Assembly.GetTypes().First(t => typeof(BasePlugin).IsAssignableFrom(t) && !t.IsAbstract);
                descriptors.Add(descriptor);
            }
            return descriptors;
        }

        public static void Register(IServiceCollection services, IConfiguration configuration, List<PluginDescriptor> descriptors)
        {
            foreach (var descriptor in descriptors)
            {
                var types = descriptor.Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
                services.AddScoped(descriptor.PluginType);
                foreach (var contract in descriptor.PluginType.GetInterfaces())
                    services.AddScoped(contract, sp => sp.GetRequiredService(descriptor.PluginType));
                foreach (var settingsType in types.Where(t => typeof(ISettings).IsAssignableFrom(t)))
                    AddSettings(services, settingsType);
                foreach (var consumer in types.Where(t => t.GetInterfaces().Any(IsConsumer)))
                    foreach (var contract in consumer.GetInterfaces().Where(IsConsumer))
                        services.AddScoped(contract, consumer);
                // This stub calls only ConfigureServices; nopCommerce also calls each startup's
                // Configure on the application pipeline, in the same Order.
                foreach (var startup in types.Where(t => typeof(INopStartup).IsAssignableFrom(t)).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order))
                    startup.ConfigureServices(services, configuration);
                services.AddMvc().AddApplicationPart(descriptor.Assembly);
            }
        }

        private static bool IsConsumer(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IConsumer<>);

        /// <summary>
        /// A settings class is loaded through ISettingService for each scope.
        /// </summary>
        public static void AddSettings(IServiceCollection services, Type settingsType)
        {
            var load = typeof(ISettingService).GetMethod(nameof(ISettingService.LoadSettingAsync)).MakeGenericMethod(settingsType);
            services.AddScoped(settingsType, sp =>
            {
                // This stub loads settings without a store id; nopCommerce's registration loads
                // them for the current store.
                var task = (Task)load.Invoke(sp.GetRequiredService<ISettingService>(), null);
                task.GetAwaiter().GetResult();
                return task.GetType().GetProperty("Result").GetValue(task);
            });
        }

        /// <summary>
        /// Host tables, a small store on an empty database, plug-in installs and update migrations.
        /// </summary>
        public static async Task StartAsync(WebApplication app, List<PluginDescriptor> descriptors)
        {
            var connectionString = app.Configuration.GetConnectionString("Default");
            CreateTables(connectionString);
            EngineContext.Current.Initialize(app.Services);

            using (var scope = app.Services.CreateScope())
                await SeedStoreAsync(scope.ServiceProvider);

            foreach (var descriptor in descriptors)
            {
                using var scope = app.Services.CreateScope();
                var settingService = scope.ServiceProvider.GetRequiredService<ISettingService>();
                var pluginsSettings = await settingService.LoadSettingAsync<PluginsSettings>();
                // Every plug-in found is installed at its first start in this stub; nopCommerce
                // installs only the plug-ins an administrator has chosen, and it applies them at
                // the next restart.
                if (!pluginsSettings.InstalledPlugins.Contains(descriptor.SystemName))
                {
                    RunMigrations(connectionString, descriptor.Assembly, MigrationProcessType.Installation);
                    await ((BasePlugin)scope.ServiceProvider.GetRequiredService(descriptor.PluginType)).InstallAsync();
                    pluginsSettings.InstalledPlugins.Add(descriptor.SystemName);
                    await settingService.SaveSettingAsync(pluginsSettings);
                }
                RunMigrations(connectionString, descriptor.Assembly, MigrationProcessType.Update);
            }
        }

        private static void CreateTables(string connectionString)
        {
            // Tables are made here straight from the linq2db entity mappings; nopCommerce creates
            // its schema through FluentMigrator migrations.
            using var db = new DataConnection(new DataOptions().UseSQLite(connectionString, LinqToDB.DataProvider.SQLite.SQLiteProvider.Microsoft));
            db.CreateTable<Setting>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<LocaleStringResource>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<GenericAttribute>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Country>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Address>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Customer>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Product>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<ShoppingCartItem>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Order>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<OrderItem>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<OrderNote>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Shipment>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<ShipmentItem>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Download>(tableOptions: TableOptions.CreateIfNotExists);
            db.CreateTable<Store>(tableOptions: TableOptions.CreateIfNotExists);
        }

        private static async Task SeedStoreAsync(IServiceProvider services)
        {
            var countries = services.GetRequiredService<IRepository<Country>>();
            if ((await countries.GetAllAsync()).Any())
                return;

            var storeUrl = services.GetRequiredService<IConfiguration>()["StoreUrl"] ?? "http://localhost/";
            await services.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Url = storeUrl });

            var greece = new Country { Name = "Greece", TwoLetterIsoCode = "GR", Published = true };
            await countries.InsertAsync(greece);
            await countries.InsertAsync(new Country { Name = "Cyprus", TwoLetterIsoCode = "CY", Published = true });
            await countries.InsertAsync(new Country { Name = "Germany", TwoLetterIsoCode = "DE", Published = true });

            var addresses = services.GetRequiredService<IRepository<Address>>();
            var origin = new Address
            {
                FirstName = "Store", LastName = "Warehouse", Company = "Demo store", Email = "store@example.com",
                CountryId = greece.Id, City = "Athens", Address1 = "Ermou 1", ZipPostalCode = "10563", PhoneNumber = "+302100000000"
            };
            await addresses.InsertAsync(origin);
            var shippingAddress = new Address
            {
                FirstName = "Maria", LastName = "Papadopoulou", Email = "maria@example.com",
                CountryId = greece.Id, City = "Athens", Address1 = "Stadiou 10", ZipPostalCode = "10564", PhoneNumber = "6912345678"
            };
            await addresses.InsertAsync(shippingAddress);
            await services.GetRequiredService<ISettingService>().SaveSettingAsync(new ShippingSettings { ShippingOriginAddressId = origin.Id });

            var customer = new Customer { Email = shippingAddress.Email, ShippingAddressId = shippingAddress.Id };
            await services.GetRequiredService<IRepository<Customer>>().InsertAsync(customer);

            var products = services.GetRequiredService<IRepository<Product>>();
            var book = new Product { Name = "Book", Price = 20m, Weight = 0.5m, Length = 20m, Width = 15m, Height = 3m };
            var mug = new Product { Name = "Mug", Price = 15m, Weight = 0.4m, Length = 10m, Width = 10m, Height = 12m, IsFreeShipping = true };
            await products.InsertAsync(book);
            await products.InsertAsync(mug);

            var cart = services.GetRequiredService<IRepository<ShoppingCartItem>>();
            await cart.InsertAsync(new ShoppingCartItem { CustomerId = customer.Id, ProductId = book.Id, Quantity = 2 });
            await cart.InsertAsync(new ShoppingCartItem { CustomerId = customer.Id, ProductId = mug.Id, Quantity = 2 });
        }

        /// <summary>
        /// Runs the assembly's migrations of one process type in version order.
        /// </summary>
        private static void RunMigrations(string connectionString, Assembly assembly, MigrationProcessType processType)
        {
            using var services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(connectionString).ScanIn(assembly).For.Migrations())
                .BuildServiceProvider(false);
            using var scope = services.CreateScope();
            var runner = (MigrationRunner)scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
            var migrations = assembly.GetTypes()
                .Select(t => (type: t, attribute: t.GetCustomAttribute<NopMigrationAttribute>()))
                .Where(m => m.attribute?.TargetMigrationProcess == processType)
                .OrderBy(m => m.attribute.Version);
            // The adapter is not an attributed migration, so FluentMigrator records no version for
            // it, and the same migrations run again on every call. nopCommerce records each
            // applied migration and skips it afterwards.
            foreach (var (type, attribute) in migrations)
                runner.ApplyMigrationUp(new NonAttributedMigrationToMigrationInfoAdapter((IMigration)Activator.CreateInstance(type), attribute.TransactionBehavior),
                    attribute.TransactionBehavior == TransactionBehavior.Default);
        }
    }
}
