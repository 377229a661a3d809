/*
 * Describes where a delivery goes: contact details, address fields, a note and a location id, each
 * a string whose JSON name is fixed by a System.Text.Json attribute to match the property name.
 */
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    public class BoxNowDestination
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

        [JsonPropertyName("addressLine2")]
        public string addressLine2 { get; set; }

        [JsonPropertyName("postalCode")]
        public string postalCode { get; set; }

        [JsonPropertyName("country")]
        public string country { get; set; }

        [JsonPropertyName("note")]
        public string note { get; set; }

        /// <summary>
        /// Nothing here requires any field, so an unset string stays null, and under default
        /// System.Text.Json options it is written as JSON null.
        /// </summary>
        [JsonPropertyName("locationId")]
        public string locationId { get; set; }
    }
}
