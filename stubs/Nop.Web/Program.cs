// Stand-in for the shop platform's host program: registers the platform services the plug-in
// calls, loads the plug-in from Plugins/, installs it on a fresh database and serves its pages.
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web;
using Nop.Web.Framework.Mvc.Routing;

// Registers only the services the plug-in needs and loads it from the Plugins/ folder beside the
// content root.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = "wwwroot" });
var services = builder.Services;
var connectionString = builder.Configuration.GetConnectionString("Default");
if (connectionString.StartsWith("Data Source=App_Data"))
    Directory.CreateDirectory(Path.Combine(builder.Environment.ContentRootPath, "App_Data"));

services.AddHttpContextAccessor();
services.AddWebEncoders(options => options.TextEncoderSettings = new TextEncoderSettings(UnicodeRanges.All));
services.AddScoped<DataConnectionScope>();
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddScoped<IWebHelper, WebHelper>();
services.AddScoped<IWorkContext, WorkContext>();
services.AddScoped<IStoreContext, StoreContext>();
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<IGenericAttributeService, GenericAttributeService>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<ICountryService, CountryService>();
services.AddScoped<IAddressService, AddressService>();
services.AddScoped<IOrderService, OrderService>();
services.AddScoped<IShipmentService, ShipmentService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<IDownloadService, DownloadService>();
services.AddScoped<IShoppingCartService, ShoppingCartService>();
services.AddScoped<IShippingService, ShippingService>();
// Writes log messages to the ASP.NET Core host log through a class in this stub. The platform's
// own logger stores each entry as a row in its log table.
services.AddScoped<Nop.Services.Logging.ILogger, HostLogger>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<ICurrencyService, CurrencyService>();
services.AddScoped<IMeasureService, MeasureService>();
services.AddScoped<IStateProvinceService, StateProvinceService>();
services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
services.AddScoped(typeof(IAttributeService<,>), typeof(AttributeService<,>));
foreach (var settingsType in new[] { typeof(WidgetSettings), typeof(ShippingSettings), typeof(CurrencySettings) })
    Plugins.AddSettings(services, settingsType);

var plugins = Plugins.Load(builder.Environment.ContentRootPath);
services.AddSingleton(plugins);
services.AddControllersWithViews().AddRazorRuntimeCompilation();
Plugins.Register(services, builder.Configuration, plugins);

Directory.CreateDirectory(Path.Combine(builder.Environment.WebRootPath, "files", "exportimport"));

var app = builder.Build();
await Plugins.StartAsync(app, plugins);

app.UseStaticFiles();
app.UseRouting();
foreach (var routeProvider in plugins.SelectMany(p => p.Assembly.GetTypes())
             .Where(t => typeof(IRouteProvider).IsAssignableFrom(t) && !t.IsAbstract)
             .Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(r => r.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

public partial class Program
{
}
