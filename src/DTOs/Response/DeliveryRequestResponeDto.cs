using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs.Response
{
    /// <summary>
    /// The courier's reply to a delivery request.
    /// </summary>
    public class DeliveryRequestResponeDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("parcels")]
        public List<Parcel> Parcels { get; set; }
    }
}
