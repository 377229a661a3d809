/*
 * Error reply body with paired Newtonsoft.Json and System.Text.Json attributes, so either
 * serializer maps the same lowercase names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Shipping.BoxNow.DTOs.Response
{
    public class ResponseErrorDto
    {
        [JsonProperty("code")]
        [JsonPropertyName("code")]
        public string Code { get; set; }

        /// <summary>
        /// Status is nullable, so a reply without it stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("status")]
        [JsonPropertyName("status")]
        public int? Status { get; set; }

        [JsonProperty("jsonSchemaErrors")]
        [JsonPropertyName("jsonSchemaErrors")]
        public List<string> JsonSchemaErrors { get; set; }
    }
}
