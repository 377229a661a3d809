/*
 * Holds a locker's id, address and name; NewOrder reads it from JSON.
 */
namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    public class BoxLockerDto
    {
        public string locker_id { get; set; }
        public string locker_address { get; set; }
        public string locker_name { get; set; }
    }
}
