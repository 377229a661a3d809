/*
 * One item of a delivery request: id, name and value as strings, weight as a decimal and
 * compartmentSize as an integer, each with its own JSON name.
 */
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    public class BoxNowItem
    {
        [JsonPropertyName("id")]
        public string id { get; set; }

        [JsonPropertyName("name")]
        public string name { get; set; }

        [JsonPropertyName("value")]
        public string value { get; set; }

        [JsonPropertyName("weight")]
        public decimal weight { get; set; }

        [JsonPropertyName("compartmentSize")]
        public int compartmentSize { get; set; }
    }
}
