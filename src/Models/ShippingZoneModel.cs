/*
 * Carries one shipping zone's values between the configure page, its zone grid and the zone AJAX
 * calls. Labels come from locale resources through NopResourceDisplayName.
 */
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Shipping.BoxNow.Models
{
    /// <summary>
    /// One shipping zone as the configure page and the zone AJAX calls show it.
    /// </summary>
    public class ShippingZoneModel
    {
        /// <summary>
        /// Zero is the default int, so a zone that has not been stored yet carries Id 0.
        /// </summary>
        public int Id { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.Country")]
        public int Country { get; set; }

        public string CountryName { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.ShippingCost")]
        public decimal ShippingCost { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.FreeDeliveryThreshold")]
        public decimal FreeDeliveryThreshold { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.EnableCodPayment")]
        public bool EnableCodPayment { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.Description")]
        public string Description { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.ShippingZones.WidgetScript")]
        public string WidgetScript { get; set; }
    }
}
