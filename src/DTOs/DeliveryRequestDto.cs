/*
 * Top-level body of a delivery request, combining an origin, a destination and a list of items
 * with order and payment fields; JSON names come from System.Text.Json attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    public class DeliveryRequestDto
    {
        [JsonPropertyName("typeOfService")]
        public string typeOfService { get; set; }

        [JsonPropertyName("description")]
        public string description { get; set; }

        [JsonPropertyName("orderNumber")]
        public string orderNumber { get; set; }

        /// <summary>
        /// invoiceValue and amountToBeCollected are strings rather than numbers, so the caller
        /// filling them in decides how amounts are formatted.
        /// </summary>
        [JsonPropertyName("invoiceValue")]
        public string invoiceValue { get; set; }

        [JsonPropertyName("paymentMode")]
        public string paymentMode { get; set; }

        [JsonPropertyName("amountToBeCollected")]
        public string amountToBeCollected { get; set; }

        [JsonPropertyName("allowReturn")]
        public bool allowReturn { get; set; }

        [JsonPropertyName("origin")]
        public BoxNowOrigin origin { get; set; }

        [JsonPropertyName("destination")]
        public BoxNowDestination destination { get; set; }

        /// <summary>
        /// A list that is never set stays null rather than empty.
        /// </summary>
        [JsonPropertyName("items")]
        public List<BoxNowItem> items { get; set; }
    }
}
