/*
 * Holds the plugin's stored configuration as one settings object. The computation method writes it
 * with defaults at install and deletes it at uninstall.
 */
using Nop.Core.Configuration;
using System;

namespace Nop.Plugin.Shipping.BoxNow
{
    /// <summary>
    /// Represents settings of the BoxNow shipping plugin
    /// </summary>
    public class BoxNowSettings : ISettings
    {
       
        public string Clientid { get; set; }
        public string ClientSecret { get; set; }
        public string ApiUrl { get; set; }
        public string PartnerId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating shippingcost
        /// </summary>
        public decimal ShippingCost { get; set; }

        public decimal FreeShipping { get; set; }

        public string WareHouseLocationString { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Install does not set these three token fields, so they stay at their defaults until
        /// other code saves them.
        /// </summary>
        public string AccessToken {get; set;}

        public int TokenExpiresIn { get; set; }

        public DateTime TokenCreated { get; set; }

        public bool SandBox { get; set; }
        /// <summary>
        /// Holds payment system names separated by commas, as the install hint describes.
        /// </summary>
        public string HidePayments { get; set; }

        public string ActivationCode { get; set; }

        /// <summary>
        /// Stores a country's database Id, not its ISO code.
        /// </summary>
        public int GreeceId {  get; set; }

    }
}
