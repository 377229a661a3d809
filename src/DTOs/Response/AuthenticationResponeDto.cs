/*
 * Holds a token reply: the access token, its type and expires_in as an integer.
 */
using Newtonsoft.Json;

namespace Nop.Plugin.Shipping.BoxNow.DTOs.Response
{
    public class AuthenticationResponeDto
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }
}
