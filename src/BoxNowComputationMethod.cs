/*
 * Offers the BoxNowService carrier as a shipping rate method at checkout and shows its widget on
 * the admin shipment page. GetShippingOptionsAsync and GetFixedRateAsync both add up the cart
 * subtotal of items that are not free-shipped and let BoxNowService turn that sum into a rate.
 * Only the options path also checks the license and the destination country first. InstallAsync
 * writes default settings and two batches of locale text, then puts the widget in the active
 * widget list. UninstallAsync removes the same settings, text and widget entry. The tracker and
 * the widget component reuse the same injected service.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Plugin.Shipping.BoxNow.Components;
using Nop.Plugin.Shipping.BoxNow.Controllers;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Services.Stores;
using Nop.Web.Framework.Infrastructure;
using RestSharp;
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;

namespace Nop.Plugin.Shipping.BoxNow
{
    /// <summary>
    /// BoxNow shipping calculator
    /// </summary>
    public class BoxNowComputationMethod : BasePlugin, IShippingRateComputationMethod, IWidgetPlugin
    {
        #region Fields

        /// <summary>
        /// Returning false keeps the widget in the admin widget list, so it can be toggled there as
        /// well as being activated at install.
        /// </summary>
        public bool HideInWidgetList => false;

        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// One service backs every rule here: license, allowed country, description and rate. The
        /// same instance is handed to each tracker.
        /// </summary>
        private readonly BoxNowService _boxnowService;
        private readonly IShippingService _shippingService;
        private readonly IShoppingCartService _shoppingCartService;
        /// <summary>
        /// This shared settings object is changed in place at install and uninstall, then saved
        /// back, so the widget's system name is added to or removed from the store's active
        /// widgets.
        /// </summary>
        private readonly WidgetSettings _widgetSettings;
        private readonly ICountryService _countryService;

        #endregion

        #region Ctor
        public BoxNowComputationMethod(
            ILocalizationService localizationService,
            ISettingService settingService,
            IWebHelper webHelper,
            BoxNowService boxnowService,
            IShippingService shippingService,
            IShoppingCartService shoppingCartService,
            WidgetSettings widgetSettings,            
                    ICountryService countryService
        )
        {

            _localizationService = localizationService;
            _settingService = settingService;
            _webHelper = webHelper;
            _boxnowService = boxnowService;
            _shippingService = shippingService;
            _shoppingCartService = shoppingCartService;
            _widgetSettings = widgetSettings;
            _countryService = countryService;
        }

        #endregion

        #region Methods



        /// <summary>
        /// Produces at most one option, and only after the request has items, a destination
        /// country, a valid license and an allowed country.
        /// </summary>
        public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest getShippingOptionRequest)
        {
            if (getShippingOptionRequest == null)
                throw new ArgumentNullException(nameof(getShippingOptionRequest));

            // A missing or empty item list ends the call with an error before any subtotal work.
            if (getShippingOptionRequest.Items == null || !getShippingOptionRequest.Items.Any())
                return new GetShippingOptionResponse { Errors = new[] { "No shipment items" } };

            // This also covers a null ShippingAddress through the null-conditional. Because of it,
            // the country id read further down cannot be null.
            if (getShippingOptionRequest.ShippingAddress?.CountryId == null)
                return new GetShippingOptionResponse { Errors = new[] { "Shipping address is not set" } };


            //get subtotal of the order
            decimal subTotal = 0;
            // Free-shipped items are left out of the sum, so they never raise the rate. For
            // example, lines of 40 and 30 where the 40 line ships free give a subtotal of 30.
            foreach (var packageItem in getShippingOptionRequest.Items)
            {
                //check whether products is free shipped
                if (await _shippingService.IsFreeShippingAsync(packageItem.ShoppingCartItem))
                {
                    //free shipping
                    continue;
                }

                //add this product to shipping cost
                subTotal += (await _shoppingCartService
                    .GetSubTotalAsync(packageItem.ShoppingCartItem, true)).subTotal;
            }

            // Built empty, so the early return below sends back no options and no errors rather
            // than a failure.
            var response = new GetShippingOptionResponse();

            int countryId = getShippingOptionRequest.ShippingAddress.CountryId.GetValueOrDefault();

            // When the license or country check fails, the method silently leaves checkout, and
            // the customer sees no error text.
            if (!_boxnowService.IsLicOk() || !_boxnowService.isAllowedCountry(countryId))
                return response;

            // The rate comes from the service using the free-shipping-filtered subtotal. Name and
            // transit days are fixed here.
            response.ShippingOptions.Add(new Core.Domain.Shipping.ShippingOption
            {
                Name = "BoxNow",
                Description = _boxnowService.GetShippingDescription(),
                Rate = _boxnowService.GetShippingCost(subTotal),
                TransitDays = 1,
            });



            return response;
        }
        

        /// <summary>
        /// Uses the same subtotal rule as GetShippingOptionsAsync, so both methods give the same
        /// rate for a given cart. It does not run the license or country checks.
        /// </summary>
        public async Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest getShippingOptionRequest)
        {
            //get subtotal of the order
            decimal subTotal = 0;
            foreach (var packageItem in getShippingOptionRequest.Items)
            {
                //check whether products is free shipped
                if (await _shippingService.IsFreeShippingAsync(packageItem.ShoppingCartItem))
                {
                    //free shipping
                    continue;
                }

                //add this product to shipping cost
                subTotal += (await _shoppingCartService
                    .GetSubTotalAsync(packageItem.ShoppingCartItem, true)).subTotal;
            }



            return _boxnowService.GetShippingCost(subTotal);
        }

        /// <summary>
        /// Gets a shipment tracker
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the shipment tracker; or null if shipment tracking isn't supported
        /// </returns>
        public Task<IShipmentTracker> GetShipmentTrackerAsync()
        {
            // A new tracker is made for each call, wrapping the shared service.
            return Task.FromResult<IShipmentTracker>(new BoxNowShipmentTracker(_boxnowService));
        }

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The admin configure route is built from the current store location.
            return $"{_webHelper.GetStoreLocation()}Admin/BoxNow/Configure";
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //settings
            var gr = await _countryService.GetCountryByTwoLetterIsoCodeAsync("GR");
            // Defaults start in sandbox mode with a flat cost of 3 and a free-shipping value of
            // 60, and hide the cash-on-delivery payment method. GreeceId stores the Id of the
            // country with ISO code GR, so install requires that country to exist in the store.
            await _settingService.SaveSettingAsync(new BoxNowSettings

            {
                ApiUrl = "https://api-stage.boxnow.gr",
                Clientid = "",
                ClientSecret = "",
                FreeShipping = 60,
                PartnerId = "",
                ShippingCost = 3,
                WareHouseLocationString = "",
                Description = "Άμεση παράδοση 24ώρες το 24ωρο στο Locker της επιλογής σου σε 1200+ σημεία Πανελλαδικά!",
                SandBox = true,
                HidePayments = "Payments.CashOnDelivery",
                ActivationCode = "0000-0000-0000",
                GreeceId = gr.Id

            });



            //locales
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {


                ["Plugins.Shipping.BoxNow.Fields.Clientid"] = "Client id",
                ["Plugins.Shipping.BoxNow.Fields.Clientid.Hint"] = "Client id.",
                ["Plugins.Shipping.BoxNow.Fields.ClientSecret"] = "ClientSecret",
                ["Plugins.Shipping.BoxNow.Fields.ClientSecret.Hint"] = "ClientSecret",
                ["Plugins.Shipping.BoxNow.Fields.ApiUrl"] = "ApiUrl",
                ["Plugins.Shipping.BoxNow.Fields.ApiUrl.Hint"] = "ApiUrl",
                ["Plugins.Shipping.BoxNow.Fields.PartnerId"] = "PartnerId",
                ["Plugins.Shipping.BoxNow.Fields.PartnerId.Hint"] = "PartnerId",
                ["Plugins.Shipping.BoxNow.Fields.ShippingCost"] = "ShippingCost",
                ["Plugins.Shipping.BoxNow.Fields.ShippingCost.Hint"] = "ShippingCost",
                ["Plugins.Shipping.BoxNow.Fields.FreeShipping"] = "FreeShipping",
                ["Plugins.Shipping.BoxNow.Fields.FreeShipping.Hint"] = "FreeShipping",
                ["Plugins.Shipping.BoxNow.Fields.WareHouseLocationString"] = "WareHouseLocation",
                ["Plugins.Shipping.BoxNow.Fields.WareHouseLocationString.Hint"] = "WareHouseLocation",
                ["Plugins.Shipping.BoxNow.Fields.SandBox"] = "SandBox",
                ["Plugins.Shipping.BoxNow.Fields.SandBox.Hint"] = "SandBox",
                ["Plugins.Shipping.BoxNow.Fields.Description"] = "Περιγραφή",
                ["Plugins.Shipping.BoxNow.Fields.Description.Hint"] = "Η περιγραφή που θα φαίνετε στον χρήστη",
                ["Plugins.Shipping.BoxNow.Fields.HidePayments"] = "Αποκρυψη Πληρωμής",
                ["Plugins.Shipping.BoxNow.Fields.HidePayments.Hint"] = "Καντε απόκρυψη πληρωμής όταν γίνει επιλογή αυτής της αποστολής βάζοντας το system name της πληρωμής , επιλεξτε πολλούς τρόπους χωρίζοντας με ',' π.χ Payments.CashOnDelivery,Payments.Check.",
                ["Plugins.Shipping.BoxNow.Fields.ActivationCode"] = "Κωδικός Ενεργοποίησης",
                ["Plugins.Shipping.BoxNow.Fields.ActivationCode.Hint"] = "Μπορείτε να λάβετε τον κωδικό πατώντας το πλήκτρο Get License OnLine"

            });

            // The shipping-zone labels share the Plugins.Shipping.BoxNow prefix with the field
            // labels, so the prefix delete at uninstall clears both batches.
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>()
            {
                ["Plugins.Shipping.BoxNow.ShippingZones.Country"] = "Χώρα",
                ["Plugins.Shipping.BoxNow.ShippingZones.ShippingCost"] = "Κόστος Αποστολής",
                ["Plugins.Shipping.BoxNow.ShippingZones.FreeDeliveryThreshold"] = "Όριο Δωρεάν Αποστολής",
                ["Plugins.Shipping.BoxNow.ShippingZones.EnableCodPayment"] = "Αντικαταβολή",
                ["Plugins.Shipping.BoxNow.ShippingZones.Enabled"] = "Ενεργό",
                ["Plugins.Shipping.BoxNow.ShippingZones.Description"] = "Περιγραφή",
                ["Plugins.Shipping.BoxNow.ShippingZones.WidgetScript"] = "Widget Script"


            });


            // The base install runs before the widget is registered. The widget name is then added
            // and saved, so the widget renders without an admin having to enable it.
            await base.InstallAsync();
            _widgetSettings.ActiveWidgetSystemNames.Add("Shipping.BoxNow");
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            //settings
            await _settingService.DeleteSettingAsync<BoxNowSettings>();
            //locales
            await _localizationService.DeleteLocaleResourcesAsync("Enums.Nop.Plugin.Shipping.BoxNow");
            // The delete matches by name prefix, so this one call removes every resource the
            // install added.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Shipping.BoxNow");
            // The widget leaves the active list too, so it no longer renders and a later install
            // adds it once.
            _widgetSettings.ActiveWidgetSystemNames.Remove("Shipping.BoxNow");
            await _settingService.SaveSettingAsync(_widgetSettings);
            await base.UninstallAsync();
        }

        /// <summary>
        /// Only one zone is registered, so the widget appears only among the order shipment detail
        /// buttons.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.OrderShipmentDetailsButtons });
        }

        /// <summary>
        /// The zone argument is ignored. Any zone would get this same component, but only one is
        /// registered.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            return typeof(WidgetBoxNowViewComponent);
        }      

        #endregion
    }
}
