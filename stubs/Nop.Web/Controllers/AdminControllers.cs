// Stand-in for the shop platform's admin pages that call the plug-in: uninstall, and an order's
// shipments with the tracking link and the shipment-buttons widget zone.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Controllers
{
    [Area("Admin")]
    public class PluginController : Controller
    {
        private readonly List<PluginDescriptor> _plugins;
        private readonly ISettingService _settingService;
        private readonly IServiceProvider _services;

        public PluginController(List<PluginDescriptor> plugins, ISettingService settingService, IServiceProvider services)
        {
            _plugins = plugins;
            _settingService = settingService;
            _services = services;
        }

        [HttpPost]
        public async Task<IActionResult> Uninstall(string systemName)
        {
            // Unlike nopCommerce, this stub uninstalls at once within the request; nopCommerce
            // only marks the plug-in for uninstall and runs UninstallAsync after the application
            // restarts.
            var descriptor = _plugins.FirstOrDefault(p => systemName == null || p.SystemName == systemName);
            var pluginsSettings = await _settingService.LoadSettingAsync<PluginsSettings>();
            if (descriptor == null || !pluginsSettings.InstalledPlugins.Remove(descriptor.SystemName))
                return NotFound();
            await ((BasePlugin)_services.GetRequiredService(descriptor.PluginType)).UninstallAsync();
            await _settingService.SaveSettingAsync(pluginsSettings);
            return Json(new { uninstalled = descriptor.SystemName });
        }
    }

    public class ShipmentDetailsPage
    {
        public ShipmentModel Shipment { get; set; }
        public string TrackingUrl { get; set; }
        public string WidgetZone { get; set; }
        public List<Type> WidgetComponents { get; set; } = new();
    }

    [Area("Admin")]
    public class OrderController : Controller
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<Shipment> _shipmentRepository;
        private readonly IRepository<ShipmentItem> _shipmentItemRepository;
        private readonly List<PluginDescriptor> _plugins;
        private readonly WidgetSettings _widgetSettings;
        private readonly ISettingService _settingService;
        private readonly IServiceProvider _services;

        public OrderController(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<Shipment> shipmentRepository,
            IRepository<ShipmentItem> shipmentItemRepository, List<PluginDescriptor> plugins, WidgetSettings widgetSettings,
            ISettingService settingService, IServiceProvider services)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _shipmentRepository = shipmentRepository;
            _shipmentItemRepository = shipmentItemRepository;
            _plugins = plugins;
            _widgetSettings = widgetSettings;
            _settingService = settingService;
            _services = services;
        }

        [HttpPost]
        public async Task<IActionResult> AddShipment(int orderId)
        {
            var order = await _orderRepository.GetByIdAsync(orderId);
            if (order == null)
                return NotFound();
            // This stub ships every order item in its full quantity, whereas nopCommerce's admin
            // form lets the user choose the quantity for each item.
            var shipment = new Shipment { OrderId = orderId, CreatedOnUtc = DateTime.UtcNow };
            await _shipmentRepository.InsertAsync(shipment);
            foreach (var item in await _orderItemRepository.GetAllAsync(q => q.Where(i => i.OrderId == orderId)))
                await _shipmentItemRepository.InsertAsync(new ShipmentItem { ShipmentId = shipment.Id, OrderItemId = item.Id, Quantity = item.Quantity });
            return Json(new { shipmentId = shipment.Id });
        }

        [HttpPost]
        public async Task<IActionResult> SetTrackingNumber(int id, string trackingNumber)
        {
            var shipment = await _shipmentRepository.GetByIdAsync(id);
            if (shipment == null)
                return NotFound();
            shipment.TrackingNumber = trackingNumber;
            await _shipmentRepository.UpdateAsync(shipment);
            return RedirectToAction(nameof(ShipmentDetails), new { id });
        }

        [HttpGet]
        public async Task<IActionResult> ShipmentDetails(int id)
        {
            var shipment = await _shipmentRepository.GetByIdAsync(id);
            if (shipment == null)
                return NotFound();
            var installed = (await _settingService.LoadSettingAsync<PluginsSettings>()).InstalledPlugins;
            var page = new ShipmentDetailsPage
            {
                Shipment = new ShipmentModel { Id = shipment.Id, OrderId = shipment.OrderId, TrackingNumber = shipment.TrackingNumber },
                WidgetZone = AdminWidgetZones.OrderShipmentDetailsButtons
            };
            // This stub asks every installed shipping plug-in for a tracking URL, so the last one
            // that answers wins; nopCommerce asks only the tracker of the shipping method the
            // order was placed with.
            foreach (var descriptor in _plugins.Where(p => installed.Contains(p.SystemName)))
            {
                var plugin = _services.GetRequiredService(descriptor.PluginType);
                if (plugin is IShippingRateComputationMethod shipping && !string.IsNullOrEmpty(shipment.TrackingNumber))
                    page.TrackingUrl = await (await shipping.GetShipmentTrackerAsync()).GetUrlAsync(shipment.TrackingNumber, shipment);
                if (plugin is IWidgetPlugin widget && _widgetSettings.ActiveWidgetSystemNames.Contains(descriptor.SystemName)
                    && (await widget.GetWidgetZonesAsync()).Contains(page.WidgetZone))
                    page.WidgetComponents.Add(widget.GetWidgetViewComponent(page.WidgetZone));
            }
            return View(page);
        }
    }
}
