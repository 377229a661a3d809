/*
 * Carries the plug-in's settings between the admin configure page and its controller, together
 * with the lists that the page's country dropdown and zone grid need. Each NopResourceDisplayName
 * attribute makes the field's label come from the locale resource with the given key.
 * AvailableCountries, ShippingZones and NewZone start as an empty list or an empty zone. A view
 * can therefore enumerate or bind them even when nothing has filled them in.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Shipping.BoxNow.Models
{
    /// <summary>
    /// The configure page: every setting, the countries and the shipping zones, plus the add-zone
    /// form bound with the "NewZone" prefix.
    /// </summary>
    public class ConfigurationModel
    {
        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.Clientid")]
        public string Clientid { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.ClientSecret")]
        public string ClientSecret { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.ApiUrl")]
        public string ApiUrl { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.PartnerId")]
        public string PartnerId { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.ShippingCost")]
        public decimal ShippingCost { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.FreeShipping")]
        public decimal FreeShipping { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.WareHouseLocationString")]
        public string WareHouseLocationString { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.Description")]
        public string Description { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.SandBox")]
        public bool SandBox { get; set; }

        /// <summary>
        /// HidePayments is free text here, not a list or a flag, so whatever format it uses is
        /// parsed wherever the setting is read.
        /// </summary>
        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.HidePayments")]
        public string HidePayments { get; set; }

        [NopResourceDisplayName("Plugins.Shipping.BoxNow.Fields.ActivationCode")]
        public string ActivationCode { get; set; }

        /// <summary>
        /// Entries are SelectListItem, the type that ASP.NET Core MVC dropdown helpers take, each
        /// with a value and a display text.
        /// </summary>
        public IList<SelectListItem> AvailableCountries { get; set; } = new List<SelectListItem>();

        public IList<ShippingZoneModel> ShippingZones { get; set; } = new List<ShippingZoneModel>();

        /// <summary>
        /// Because of the prefix, posted fields such as NewZone.Country and NewZone.ShippingCost
        /// fill this object and not the top-level ShippingCost or Description of the same names.
        /// </summary>
        public ShippingZoneModel NewZone { get; set; } = new ShippingZoneModel();
    }
}
