/*
 * Internal pair of warehouse id and name, both strings.
 */
namespace Nop.Plugin.Shipping.BoxNow.Domain
{
    internal class WareHouseLocations
    {
        public string WarehouseId { get; set; }
        public string WarehouseName { get; set; }
    }
}
