using System.Collections.Generic;
using Nop.Plugin.Shipping.BoxNow.DTOs.Response;

namespace Nop.Plugin.Shipping.BoxNow
{
    /// <summary>
    /// Outcome of a delivery request: the parcels on success, else the error messages.
    /// </summary>
    public class BoxNowDeliveryResult
    {
        public bool Success { get; set; }
        public List<Parcel> Parcels { get; set; } = new();
        public List<string> Errors { get; set; } = new();
    }
}
