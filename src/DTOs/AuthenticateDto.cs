/*
 * Three string properties holding a grant type and a client credential pair.
 */
namespace Nop.Plugin.Shipping.BoxNow.DTOs
{
    public class AuthenticateDto
    {
        public string grant_type { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
    }
}
