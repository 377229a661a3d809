namespace Nop.Plugin.Shipping.BoxNow.Models.Order
{
    /// <summary>
    /// What the admin shipment widget shows: LockerID "-1" for an order not shipped with BoxNow, a
    /// ParcelUrl once a label exists, else the create-delivery form's values.
    /// </summary>
    public class BoxNowShipmentDetailsModel
    {
        public string LockerID { get; set; }
        public int OrderID { get; set; }
        public int ShippmentId { get; set; }
        public string CompartmentSize { get; set; }
        public string LocationId { get; set; }
        public string ParcelUrl { get; set; }
    }
}
