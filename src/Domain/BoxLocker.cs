/*
 * Plain locker record whose fields, latitude and longitude included, are all strings and carry no
 * serialization attributes.
 */
namespace Nop.Plugin.Shipping.BoxNow.Domain
{
    public class BoxLocker
    {
        public string boxnowLockerId { get; set; }
        public string boxnowLockerLat { get; set; }
        public string boxnowLockerLng { get; set; }
        public string boxnowLockerName { get; set; }
        public string boxnowLockerPostalCode { get; set; }
        public string boxnowLockerAddressLine1 { get; set; }
        public string boxnowLockerAddressLine2 { get; set; }
    }
}
