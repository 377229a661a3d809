// Stand-in for the shop platform's services (Nop.Services.*): the interfaces the plug-in calls,
// and implementations that do the work over the repositories. Interfaces the plug-in only injects
// are empty.
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using Nop.Core;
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
using Nop.Data;
using Nop.Services.Shipping.Tracking;

namespace Nop.Services
{
    public static class NopServicesDefaults
    {
    }
}

namespace Nop.Services.Attributes
{
    public interface IAttributeService<TAttribute, TAttributeValue>
    {
    }

    public class AttributeService<TAttribute, TAttributeValue> : IAttributeService<TAttribute, TAttributeValue>
    {
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;

        public ProductService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository) => _addressRepository = addressRepository;

        public Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);
    }

    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    /// <summary>
    /// Strings per entity, key and store; other values as JSON. Saving null or empty deletes.
    /// </summary>
    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _attributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        private Task<GenericAttribute> FindAsync(BaseEntity entity, string key, int storeId)
        {
            var keyGroup = entity.GetType().Name;
            return _attributeRepository.Table.FirstOrDefaultAsync(a =>
                a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.Key == key && a.StoreId == storeId);
        }

        public async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var attribute = await FindAsync(entity, key, storeId);
            if (string.IsNullOrEmpty(attribute?.Value))
                return defaultValue;
            // A stored string comes back as it is, and other types are read back from JSON. The
            // platform converts stored text with its type converters instead, so the text of a
            // non-string value can differ between the two.
            return attribute.Value is TPropType text ? text : JsonSerializer.Deserialize<TPropType>(attribute.Value);
        }

        public async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            // Non-string values are stored as JSON here, for example true is stored as "true" and
            // 12 as "12".
            var text = value is string s ? s : value == null ? null : JsonSerializer.Serialize(value);
            var attribute = await FindAsync(entity, key, storeId);
            if (string.IsNullOrEmpty(text))
            {
                if (attribute != null)
                    await _attributeRepository.DeleteAsync(attribute);
            }
            else if (attribute != null)
            {
                attribute.Value = text;
                await _attributeRepository.UpdateAsync(attribute);
            }
            else
            {
                await _attributeRepository.InsertAsync(new GenericAttribute
                {
                    EntityId = entity.Id, KeyGroup = entity.GetType().Name, Key = key, Value = text, StoreId = storeId
                });
            }
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>
    /// One row per settings class, named after the class, holding its properties as JSON.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        /// <summary>
        /// One row per settings class, named after the class (for example ShippingSettings), holds
        /// the whole object as JSON. The platform keeps one row per property, and its load and save
        /// methods also take a store id.
        /// </summary>
        private Task<Setting> FindAsync<T>() => _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == typeof(T).Name);

        public async Task<T> LoadSettingAsync<T>() where T : ISettings, new()
        {
            var setting = await FindAsync<T>();
            return setting == null ? new T() : JsonSerializer.Deserialize<T>(setting.Value);
        }

        public async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
        {
            var setting = await FindAsync<T>();
            if (setting == null)
            {
                await _settingRepository.InsertAsync(new Setting { Name = typeof(T).Name, Value = JsonSerializer.Serialize(settings) });
                return;
            }
            setting.Value = JsonSerializer.Serialize(settings);
            await _settingRepository.UpdateAsync(setting);
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var setting = await FindAsync<T>();
            if (setting != null)
                await _settingRepository.DeleteAsync(setting);
        }

        /// <summary>
        /// Does nothing, because this stub caches no settings. On the platform this call clears
        /// cached settings.
        /// </summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
        Task<Country> GetCountryByIdAsync(int countryId);
        Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository) => _countryRepository = countryRepository;

        public Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false)
        {
            // languageId is ignored here, so country names are never localized and are sorted by
            // the stored Name.
            return _countryRepository.GetAllAsync(q => (showHidden ? q : q.Where(c => c.Published)).OrderBy(c => c.Name));
        }

        public Task<Country> GetCountryByIdAsync(int countryId) => _countryRepository.GetByIdAsync(countryId);

        public Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode)
        {
            return _countryRepository.Table.FirstOrDefaultAsync(c => c.TwoLetterIsoCode == twoLetterIsoCode);
        }
    }

    public interface ICurrencyService
    {
    }

    public class CurrencyService : ICurrencyService
    {
    }

    public interface IMeasureService
    {
    }

    public class MeasureService : IMeasureService
    {
    }

    public interface IStateProvinceService
    {
    }

    public class StateProvinceService : IStateProvinceService
    {
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository) => _resourceRepository = resourceRepository;

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            // Resources carry no language here, so the single stored row is returned whatever the
            // working language is.
            var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == resourceKey);
            return resource?.ResourceValue ?? resourceKey;
        }

        /// <summary>
        /// languageId is ignored, so each resource name has exactly one row, updated in place when
        /// it already exists.
        /// </summary>
        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            foreach (var (name, value) in resources)
            {
                var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == name);
                if (resource == null)
                {
                    await _resourceRepository.InsertAsync(new LocaleStringResource { ResourceName = name, ResourceValue = value });
                    continue;
                }
                resource.ResourceValue = value;
                await _resourceRepository.UpdateAsync(resource);
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            // languageId is ignored here, so every resource whose name starts with the prefix is
            // deleted.
            foreach (var resource in await _resourceRepository.GetAllAsync(q => q.Where(r => r.ResourceName.StartsWith(resourceNamePrefix))))
                await _resourceRepository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task InformationAsync(string message, Exception exception = null, Customer customer = null);
    }

    /// <summary>
    /// Writes to the host's log.
    /// </summary>
    public class HostLogger : ILogger
    {
        private readonly ILogger<HostLogger> _logger;

        public HostLogger(ILogger<HostLogger> logger) => _logger = logger;

        /// <summary>
        /// The message goes to the host log with the customer's id, or null when no customer is
        /// given. The platform instead inserts a log row into its database.
        /// </summary>
        public Task InformationAsync(string message, Exception exception = null, Customer customer = null)
        {
            _logger.LogInformation(exception, "{Message} (customer {CustomerId})", message, customer?.Id);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Media
{
    public interface IDownloadService
    {
        Task<Download> GetDownloadByIdAsync(int downloadId);
        Task InsertDownloadAsync(Download download);
    }

    public class DownloadService : IDownloadService
    {
        private readonly IRepository<Download> _downloadRepository;

        public DownloadService(IRepository<Download> downloadRepository) => _downloadRepository = downloadRepository;

        public Task<Download> GetDownloadByIdAsync(int downloadId) => _downloadRepository.GetByIdAsync(downloadId);

        public Task InsertDownloadAsync(Download download) => _downloadRepository.InsertAsync(download);
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>
    /// Writes each notification to the host's log.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> _logger;

        public NotificationService(ILogger<NotificationService> logger) => _logger = logger;

        /// <summary>
        /// The platform queues notifications so they are shown on the next page. Here they only
        /// reach the host log, encode is ignored, and nothing is shown to the user.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => _logger.LogInformation("Success: {Message}", message);

        public void ErrorNotification(string message, bool encode = true) => _logger.LogWarning("Error: {Message}", message);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task UpdateOrderAsync(Order order);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task<OrderItem> GetOrderItemByIdAsync(int orderItemId);
        Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId);
        Task InsertOrderNoteAsync(OrderNote orderNote);
        Task DeleteOrderNoteAsync(OrderNote orderNote);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<OrderNote> _orderNoteRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<OrderNote> orderNoteRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _orderNoteRepository = orderNoteRepository;
        }

        public Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

        public Task UpdateOrderAsync(Order order) => _orderRepository.UpdateAsync(order);

        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) => _orderItemRepository.GetAllAsync(q => q.Where(i => i.OrderId == orderId));

        public Task<OrderItem> GetOrderItemByIdAsync(int orderItemId) => _orderItemRepository.GetByIdAsync(orderItemId);

        public Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId) => _orderNoteRepository.GetAllAsync(q => q.Where(n => n.OrderId == orderId).OrderBy(n => n.Id));

        public Task InsertOrderNoteAsync(OrderNote orderNote) => _orderNoteRepository.InsertAsync(orderNote);

        public Task DeleteOrderNoteAsync(OrderNote orderNote) => _orderNoteRepository.DeleteAsync(orderNote);
    }

    public interface IShoppingCartService
    {
        Task<(decimal unitPrice, decimal subTotal)> GetSubTotalAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts);
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<Product> _productRepository;

        public ShoppingCartService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public async Task<(decimal unitPrice, decimal subTotal)> GetSubTotalAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts)
        {
            var product = await _productRepository.GetByIdAsync(shoppingCartItem.ProductId);
            // The unit price is the product's stored Price alone, and includeDiscounts is ignored.
            // No discounts, attribute prices or tier prices are applied as they are on the
            // platform. For example, Price 12.50 and Quantity 3 give (12.50, 37.50).
            return (product.Price, product.Price * shoppingCartItem.Quantity);
        }
    }

    public interface IOrderTotalCalculationService
    {
    }

    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentMethod
    {
    }
}

namespace Nop.Services.Plugins
{
    public abstract class BasePlugin
    {
        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Shipping
{
    public class GetShippingOptionRequest
    {
        public IList<PackageItem> Items { get; set; } = new List<PackageItem>();
        public Address ShippingAddress { get; set; }

        public class PackageItem
        {
            public PackageItem(ShoppingCartItem shoppingCartItem)
            {
                ShoppingCartItem = shoppingCartItem;
            }

            public ShoppingCartItem ShoppingCartItem { get; }
        }
    }

    public class GetShippingOptionResponse
    {
        public IList<ShippingOption> ShippingOptions { get; set; } = new List<ShippingOption>();
        public IList<string> Errors { get; set; } = new List<string>();
    }

    public interface IShippingRateComputationMethod
    {
        Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest getShippingOptionRequest);
        Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest getShippingOptionRequest);
        Task<IShipmentTracker> GetShipmentTrackerAsync();
    }

    public interface IShippingService
    {
        Task<bool> IsFreeShippingAsync(ShoppingCartItem shoppingCartItem);
    }

    public class ShippingService : IShippingService
    {
        private readonly IRepository<Product> _productRepository;

        public ShippingService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public async Task<bool> IsFreeShippingAsync(ShoppingCartItem shoppingCartItem)
        {
            return (await _productRepository.GetByIdAsync(shoppingCartItem.ProductId))?.IsFreeShipping ?? false;
        }
    }

    public interface IShipmentService
    {
        Task<Shipment> GetShipmentByIdAsync(int shipmentId);
        Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId);
    }

    public class ShipmentService : IShipmentService
    {
        private readonly IRepository<Shipment> _shipmentRepository;
        private readonly IRepository<ShipmentItem> _shipmentItemRepository;

        public ShipmentService(IRepository<Shipment> shipmentRepository, IRepository<ShipmentItem> shipmentItemRepository)
        {
            _shipmentRepository = shipmentRepository;
            _shipmentItemRepository = shipmentItemRepository;
        }

        public Task<Shipment> GetShipmentByIdAsync(int shipmentId) => _shipmentRepository.GetByIdAsync(shipmentId);

        public Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId)
        {
            return _shipmentItemRepository.GetAllAsync(q => q.Where(i => i.ShipmentId == shipmentId));
        }
    }
}

namespace Nop.Services.Shipping.Tracking
{
    public interface IShipmentTracker
    {
        Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null);
        Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreContext
    {
    }
}
