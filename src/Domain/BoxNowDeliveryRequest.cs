/*
 * Groups what a delivery request needs from the store: the Order, its delivery Address, and the
 * location, compartment, shipment and locker values.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;

namespace Nop.Plugin.Shipping.BoxNow.Domain
{
    public class BoxNowDeliveryRequest
    {
        public Order Order { set; get; }
        public Address DeliveryAddress { set; get; }
        public string LocationId { set; get; }
        public int CompartmentSize { set; get; }
        public int ShippmentId { set; get; }
        public int LockerID { set; get; }
    }
}
