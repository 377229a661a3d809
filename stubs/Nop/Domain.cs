// Stand-in for the shop platform's domain entities and settings (Nop.Core.Domain.*): only the
// members that the plug-in and the host stand-in use.
using LinqToDB.Mapping;
using Nop.Core.Configuration;

namespace Nop.Core.Domain
{
    public class StoreInformationSettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Weight { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public bool IsFreeShipping { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public int? ShippingAddressId { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string SelectedShippingOptionAttribute => "SelectedShippingOption";
        public static string SelectedPaymentMethodAttribute => "SelectedPaymentMethod";
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
        public bool Published { get; set; }
    }

    public class CurrencySettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    /// <summary>
    /// Only two levels are defined here, with the platform's numbers. Any other level value casts
    /// to an unnamed member.
    /// </summary>
    public enum LogLevel
    {
        Information = 20,
        Error = 40
    }
}

namespace Nop.Core.Domain.Media
{
    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public bool UseDownloadUrl { get; set; }
        public string DownloadUrl { get; set; }
        public byte[] DownloadBinary { get; set; }
        public string ContentType { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public bool IsNew { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    using Nop.Core.Domain.Payments;

    public class Order : BaseEntity
    {
        public int CustomerId { get; set; }
        public string CustomOrderNumber { get; set; }
        public decimal OrderTotal { get; set; }
        public int? ShippingAddressId { get; set; }
        public string ShippingMethod { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public int PaymentStatusId { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        [NotColumn]
        public PaymentStatus PaymentStatus
        {
            get => (PaymentStatus)PaymentStatusId;
            set => PaymentStatusId = (int)value;
        }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal? ItemWeight { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public int DownloadId { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }

    public class CheckoutAttribute : BaseEntity
    {
    }

    public class CheckoutAttributeValue : BaseEntity
    {
    }

    public class OrderPlacedEvent
    {
        public OrderPlacedEvent(Order order)
        {
            Order = order;
        }

        public Order Order { get; }
    }
}

namespace Nop.Core.Domain.Payments
{
    /// <summary>
    /// Only two statuses are defined here, with the platform's numbers. A PaymentStatusId of any
    /// other value gives an unnamed PaymentStatus through the Order property.
    /// </summary>
    public enum PaymentStatus
    {
        Pending = 10,
        Paid = 30
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class ShippingOption
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Rate { get; set; }
        public int? TransitDays { get; set; }
    }

    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShipmentItem : BaseEntity
    {
        public int ShipmentId { get; set; }
        public int OrderItemId { get; set; }
        public int Quantity { get; set; }
    }

    public class ShipmentStatusEvent
    {
    }

    public class ShippingSettings : ISettings
    {
        public int ShippingOriginAddressId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Url { get; set; }
    }
}
