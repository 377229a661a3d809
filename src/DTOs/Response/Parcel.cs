/*
 * A parcel reply; only Id carries a System.Text.Json name mapping, ParcelUrl has none.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs.Response
{
    public class Parcel
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        public string ParcelUrl { get; set; }
    }
}
