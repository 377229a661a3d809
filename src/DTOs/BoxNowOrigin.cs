/*
 * Holds the sender's contact details, address and location of a delivery request. System.Text.Json
 * writes each property under the name in its JsonPropertyName attribute, and that attribute takes
 * precedence over any naming policy set on the serializer, so these exact names are what the
 * courier receives.
 */
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    /// <summary>
    /// The sender's side of a delivery request, named like BoxNowDestination.
    /// </summary>
    public class BoxNowOrigin
    {
        [JsonPropertyName("contactNumber")]
        public string contactNumber { get; set; }

        [JsonPropertyName("contactEmail")]
        public string contactEmail { get; set; }

        [JsonPropertyName("contactName")]
        public string contactName { get; set; }

        [JsonPropertyName("title")]
        public string title { get; set; }

        [JsonPropertyName("name")]
        public string name { get; set; }

        [JsonPropertyName("addressLine1")]
        public string addressLine1 { get; set; }

        [JsonPropertyName("postalCode")]
        public string postalCode { get; set; }

        [JsonPropertyName("country")]
        public string country { get; set; }

        [JsonPropertyName("locationId")]
        public string locationId { get; set; }
    }
}
