/*
 * Stored shipping zone settings; inheriting BaseEntity gives it an entity Id, and Country is held
 * as an integer rather than a name.
 */
using Nop.Core;

namespace Nop.Plugin.Shipping.BoxNow.Domain
{
    public class BoxNowShippingZone: BaseEntity
    {
        public int Country { set; get; }
        public decimal ShippingCost { get; set; }
        public decimal FreeDeliveryThreshold { get; set; }
        public bool EnableCodPayment { get; set; }

        public bool Enabled { get; set; }

        public string Description { get; set; }

        public string WidgetScript { get; set; }
    }
}
