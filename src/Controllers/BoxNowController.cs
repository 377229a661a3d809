/*
 * Serves storefront and admin endpoints for the courier integration. The storefront gets a widget
 * script URL per country and stores the customer's chosen locker as a JSON generic attribute.
 * Admins create and cancel deliveries through BoxNowService, edit plugin settings and per-country
 * shipping zones, and record a locker on an order as an order note in the "BoxNow Locker
 * ID:|id|name" format that the shipment-details widget parses. A licence type is computed in the
 * constructor from the store location, module SKU, version and activation code. It is recomputed
 * when settings are saved or a licence is fetched from a remote endpoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Plugin.Shipping.BoxNow.DTOs;
using Nop.Plugin.Shipping.BoxNow.Models;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services.Attributes;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Shipping.BoxNow.Controllers
{
    public class BoxNowController : BaseController
    {
        /// <summary>
        /// Holds the licence result for this controller instance; it is written in the constructor,
        /// CheckLicence and GetLicence.
        /// </summary>
        private LicType _LicenceType;

        /// <summary>
        /// The SKU and version are passed with the store location to every licence check and are
        /// embedded in the licence request.
        /// </summary>
        private readonly string ModuleSku = "NC-SW-017";
        private readonly string Ver = "4.9";
        private readonly DateTime ModuleCreation = new DateTime(2026, 1, 1);

        #region Fields

        private readonly IWorkContext _workContext;
        private readonly IAttributeService<CheckoutAttribute, CheckoutAttributeValue> _checkoutAttributeService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly BoxNowService                                               _boxNowService;
        private readonly IOrderService                                               _orderService;
        private readonly IAddressService                                             _addressService;
        private readonly BoxNowSettings                                              _boxNowSettings;
        private readonly ISettingService _settingService;
        private readonly INotificationService _notificationService;
        private readonly IWebHelper _webHelper;
        private readonly IShippingZoneService _shippingZoneService;
        private readonly ICountryService _countryService;
        #endregion

        #region Ctor


        public BoxNowController(
            IWorkContext                                      workContext,
            IAttributeService<CheckoutAttribute, CheckoutAttributeValue> checkoutAttributeService, IGenericAttributeService genericAttributeService,
            BoxNowService                                     boxNowService,
            IOrderService                                     orderService,
            IAddressService                                   addressService,
            BoxNowSettings                                   boxNowSettings, ISettingService settingService, INotificationService notificationService, IWebHelper webHelper, IShippingZoneService shippingZoneService, ICountryService countryService)
        {
            _workContext                  = workContext;
            _checkoutAttributeService = checkoutAttributeService;
            _genericAttributeService = genericAttributeService;
            _boxNowService                = boxNowService;
            _orderService                 = orderService;
            _addressService               = addressService;
            _boxNowSettings               = boxNowSettings;
            _settingService = settingService;
            _notificationService = notificationService;
            _webHelper = webHelper;
            _shippingZoneService = shippingZoneService;
            _countryService = countryService;

            // ASP.NET Core creates controllers per request, so this check runs once for each
            // request handled here.
            _LicenceType = MyCrypto.Check(_webHelper.GetStoreLocation(), ModuleSku, Ver, _boxNowSettings.ActivationCode);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the widget script URL for the given country (or the default URL)
        /// </summary>
        [HttpGet]
        [IgnoreAntiforgeryToken]
        public async Task<IActionResult> GetWidgetScriptByCountry(int countryId)
        {
            try
            {
                // If no country specified, return default script
                if (countryId <= 0)
                {
                    // A countryId of 0 or less means no country was chosen, so the default script
                    // is returned without a zone lookup.
                    return Ok(new { script = "https://widget-cdn.boxnow.gr/map-widget/client/v4.js" });
                }

                // Get the shipping zone for this country
                var zone = await _shippingZoneService.GetByCountryAsync(countryId);
                // A missing zone, or one whose WidgetScript is null or whitespace, falls back to
                // the default script.
                var script = string.IsNullOrWhiteSpace(zone?.WidgetScript)
                    ? "https://widget-cdn.boxnow.gr/map-widget/client/v4.js"
                    : zone.WidgetScript;

                return Ok(new { script });
            }
            catch
            {
                // Any failure during the lookup also yields the default, so the caller always
                // receives 200 with a script field.
                return Ok(new { script = "https://widget-cdn.boxnow.gr/map-widget/client/v4.js" });
            }
        }
        [HttpPost]
        public virtual async Task<IActionResult> SetBoxnowLocker(
            [FromBody] BoxLockerDto locker)
        {
            if (locker == null)
                return BadRequest();

            var customer = await _workContext.GetCurrentCustomerAsync();

            // The whole DTO is stored as JSON under "CurrentLocker" for the current customer,
            // replacing any earlier choice.
            string JsonString = JsonSerializer.Serialize(locker);

            await _genericAttributeService.SaveAttributeAsync(customer, "CurrentLocker", JsonString);

            return Ok();
        }

        [AuthorizeAdmin]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Route("CreateDelivery")]
        public async Task<IActionResult> CreateDelivery(int orderId, int compartmentSize, int locationId, int shippmentId, int lockerId)
        {
            Order order = await _orderService.GetOrderByIdAsync(orderId);

            // Returns a JSON string message, not the success/err object the other branches return.
            if (!order.ShippingAddressId.HasValue)
                return Json("Δεν υπάρχει διέυθυνση αποστολής");

            // In sandbox mode every delivery targets demo locker 32, whatever locker the admin
            // selected; the other values pass through unchanged.
            int locker = _boxNowSettings.SandBox ? 32 : lockerId;//32 is a demo locker

            // The HasValue check above guarantees a real id here.
            Address address = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.GetValueOrDefault());

            BoxNowDeliveryResult result =  await _boxNowService.CreateDeliveryAsync(new BoxNowDeliveryRequest { DeliveryAddress = address, Order = order, LocationId = locationId.ToString() , CompartmentSize = compartmentSize , ShippmentId = shippmentId,LockerID=locker });

            if (result == null)//the courier answered neither 200 nor 400
                return Json(new { success = false, err = "error" });
            // On success the first parcel's id is returned; on failure, the first error string.
            if (result.Success)
                return Json( new { success=result.Success , parcel =result.Parcels[0].Id });
            else
                return Json(new { success = false, err = result.Errors[0] });

        }

        [AuthorizeAdmin]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Route("CancelDelivery")]
        public async Task<IActionResult> CancelDelivery(int shippmentId)
        {

            var result = await _boxNowService.CancelParcel(shippmentId);

            // Both branches serialize the result string as is, so the client receives "ok" or the
            // service's message.
            if (result == "ok")
                return Json("ok");
            else
                return Json(result);
        }
        #endregion


        #region Admin Actions ΧΩΡΙΣ LICENSE CHECK

        /// <summary>
        /// Displays plugin configuration page
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> Configure()
        {
            // Settings are loaded through the setting service, so after a save and cache clear the
            // form shows stored values.
            var settings = await _settingService.LoadSettingAsync<BoxNowSettings>();
            var model = new ConfigurationModel
            {
                Clientid = settings.Clientid,
                ClientSecret = settings.ClientSecret,
                ApiUrl = settings.ApiUrl,
                PartnerId = settings.PartnerId,

                ShippingCost = settings.ShippingCost,
                FreeShipping = settings.FreeShipping,
                WareHouseLocationString = settings.WareHouseLocationString,
                Description = settings.Description,
                SandBox = settings.SandBox,
                HidePayments = settings.HidePayments,
                ActivationCode = settings.ActivationCode
            };

            // Load shipping zones
            var zones = await _shippingZoneService.GetAllAsync();
            
            // Load ALL countries into a dictionary for fast lookup
            var countries = await _countryService.GetAllCountriesAsync(showHidden: false);
            // Maps country id to name for the zone rows; hidden countries are excluded, so their
            // zones show the numeric id as their name.
            var countryDict = countries.ToDictionary(c => c.Id, c => c.Name);
            
            model.AvailableCountries = countries
                .Select(c => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
                {
                    Text = c.Name,
                    Value = c.Id.ToString()
                })
                .ToList();

            model.ShippingZones = zones
                .Select(z => new ShippingZoneModel
                {
                    Id = z.Id,
                    Country = z.Country,
                    CountryName = countryDict.ContainsKey(z.Country) ? countryDict[z.Country] : z.Country.ToString(),
                    ShippingCost = z.ShippingCost,
                    FreeDeliveryThreshold = z.FreeDeliveryThreshold,
                    EnableCodPayment = z.EnableCodPayment,
                    Enabled = z.Enabled,
                    Description = z.Description,
                    WidgetScript = z.WidgetScript
                })
                .ToList();

            return View("~/Plugins/Shipping.BoxNow/Views/Configure.cshtml", model);
        }

        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [AutoValidateAntiforgeryToken]
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // When validation fails, the page is rebuilt from stored settings and the posted
            // values are not shown back.
            if (!ModelState.IsValid)
                return await Configure();

            // save settings
            var settings = await _settingService.LoadSettingAsync<BoxNowSettings>();

            // Joins the three connection values so a change to any of them is detected with one
            // comparison.
            var oldvl = settings.Clientid + settings.ClientSecret + settings.ApiUrl;
            var newvl = model.Clientid + model.ClientSecret + model.ApiUrl;

            if (oldvl != newvl)
            {
                //reset token
                settings.AccessToken = string.Empty;
                // The stored access token is cleared and its creation time reset to
                // DateTime.MinValue whenever the credentials or API URL change.
                settings.TokenCreated = new DateTime();
            }

            settings.Clientid = model.Clientid;
            settings.ClientSecret = model.ClientSecret;
            settings.ApiUrl = model.ApiUrl;
            settings.PartnerId = model.PartnerId;

            settings.ShippingCost = model.ShippingCost;
            settings.FreeShipping = model.FreeShipping;
            settings.WareHouseLocationString = model.WareHouseLocationString;
            settings.Description = model.Description;
            settings.SandBox = model.SandBox;
            settings.HidePayments = model.HidePayments;
            settings.ActivationCode = model.ActivationCode;
            // Recomputes _LicenceType for the new activation code and posts the matching
            // notification before saving.
            var info = CheckLicence(settings.ActivationCode);

            await _settingService.SaveSettingAsync(settings);

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            _notificationService.SuccessNotification("Settings saved successfully.");

            // Renders the configuration view directly, with no redirect, so the success
            // notification appears on the rebuilt page.
            return await Configure();
        }


        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddShippingZone([Bind(Prefix = "NewZone")] ShippingZoneModel model)
        {
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification("Please check the input values.");
                return await Configure();
            }

            // Zones added through this form are always enabled and get no description or widget
            // script.
            var entity = new Domain.BoxNowShippingZone
            {
                Country = model.Country,
                ShippingCost = model.ShippingCost,
                FreeDeliveryThreshold = model.FreeDeliveryThreshold,
                EnableCodPayment = model.EnableCodPayment,
                Enabled = true
            };

            await _shippingZoneService.UpsertByCountryAsync(entity);

            _notificationService.SuccessNotification("Shipping zone saved.");
            return await Configure();
        }

        /// <summary>
        /// AJAX endpoint to add shipping zone without page reload
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> AddShippingZoneAjax([FromBody] ShippingZoneModel model)
        {
            if (model == null)
                return BadRequest("Invalid payload");

            // If Id > 0, perform an update of the existing entity
            if (model.Id > 0)
            {
                var existing = await _shippingZoneService.GetByIdAsync(model.Id);
                if (existing == null)
                    return NotFound();

                existing.Country = model.Country;
                existing.ShippingCost = model.ShippingCost;
                existing.FreeDeliveryThreshold = model.FreeDeliveryThreshold;
                existing.EnableCodPayment = model.EnableCodPayment;
                existing.Enabled = model.Enabled;
                // Null description or script values are stored as empty strings so the entity
                // never holds null in these fields.
                existing.Description = model.Description ?? string.Empty;
                existing.WidgetScript = model.WidgetScript ?? string.Empty;

                await _shippingZoneService.UpdateAsync(existing);

                return Ok(new { success = true, updated = true });
            }

            var entity = new Domain.BoxNowShippingZone
            {
                Country = model.Country,
                ShippingCost = model.ShippingCost,
                FreeDeliveryThreshold = model.FreeDeliveryThreshold,
                EnableCodPayment = model.EnableCodPayment,
                Enabled = model.Enabled,
                Description = model.Description ?? string.Empty,
                WidgetScript = model.WidgetScript ?? string.Empty
            };

            await _shippingZoneService.UpsertByCountryAsync(entity);

            return Ok(new { success = true, created = true });
        }

        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteShippingZone(int id)
        {
            // The form-based delete reports through notifications and rerenders the whole
            // configuration page in both cases.
            var entity = await _shippingZoneService.GetByIdAsync(id);
            if (entity != null)
            {
                await _shippingZoneService.DeleteAsync(entity);
                _notificationService.SuccessNotification("Shipping zone deleted.");
            }
            else
            {
                _notificationService.ErrorNotification("Shipping zone not found.");
            }

            return await Configure();
        }

        /// <summary>
        /// AJAX endpoint to delete a shipping zone without page reload
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> DeleteShippingZoneAjax(int id)
        {
            var entity = await _shippingZoneService.GetByIdAsync(id);
            // The AJAX variant reports a missing zone as 404 instead of a notification.
            if (entity == null)
                return NotFound();

            await _shippingZoneService.DeleteAsync(entity);
            return Ok(new { success = true });
        }


        /// <summary>
        /// AJAX endpoint to get shipping zone details for editing
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpGet]
        public async Task<IActionResult> GetShippingZoneAjax(int id)
        {
            var entity = await _shippingZoneService.GetByIdAsync(id);
            if (entity == null)
                return NotFound();

            // If the country no longer exists, CountryName is null while Country keeps the stored
            // id.
            var country = await _countryService.GetCountryByIdAsync(entity.Country);

            var model = new ShippingZoneModel
            {
                Id = entity.Id,
                Country = entity.Country,
                CountryName = country?.Name,
                ShippingCost = entity.ShippingCost,
                FreeDeliveryThreshold = entity.FreeDeliveryThreshold,
                EnableCodPayment = entity.EnableCodPayment,
                Enabled = entity.Enabled,
                Description = entity.Description,
                WidgetScript = entity.WidgetScript
            };

            return Ok(model);
        }
        /// <summary>
        /// Returns the key unchanged for every defined LicType and posts a notification for all but
        /// Trial; only values outside the enum yield "0000-0000-0000".
        /// </summary>
        private string CheckLicence(string key)
        {
            _LicenceType = MyCrypto.Check(_webHelper.GetStoreLocation(), ModuleSku, Ver, key);
            switch (_LicenceType)
            {
                case LicType.Full:
                    _notificationService.SuccessNotification("Ready To Go!!!! , The Module is activated");
                    return key;

                case LicType.Trial:
                    return key;

                case LicType.Demo:
                    _notificationService.SuccessNotification("The Module is working on Demo Mode!!!! ");
                    return key;

                case LicType.Free:
                    _notificationService.SuccessNotification("The Module is fully working for Free !!!! ");
                    return key;

                case LicType.Error:
                    _notificationService.ErrorNotification("Sorry but we have a problem with the licence");
                    return key;

                default:
                    return "0000-0000-0000";
            }
        }

        /// <summary>
        /// Save BoxNow locker for a specific order (admin)
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [HttpPost]
        public async Task<IActionResult> SetOrderLocker(int orderId, [FromBody] DTOs.BoxLockerDto locker)
        {
            // A null body or an orderId of 0 or less is rejected before any lookup.
            if (locker == null || orderId <= 0)
                return BadRequest();

            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null)
                return NotFound();

            try
            {
                // Remove any existing BoxNow locker notes
                var notes = await _orderService.GetOrderNotesByOrderIdAsync(orderId);
                // Only the first matching locker note is deleted before the new one is added.
                var oldNote = notes.FirstOrDefault(n => n.Note.Contains("BoxNow Locker ID:|"));
                if (oldNote != null)
                    await _orderService.DeleteOrderNoteAsync(oldNote);

                // Add new locker note
                var orderNote = new OrderNote
                {
                    DisplayToCustomer = true,
                    Note = $"BoxNow Locker ID:|{locker.locker_id}|{locker.locker_name} , Διέυθυνση παραλαβής:{locker.locker_address}",
                    OrderId = orderId,
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _orderService.InsertOrderNoteAsync(orderNote);
                await _orderService.UpdateOrderAsync(order);

                return Ok(new { success = true });
            }
            catch (Exception ex)
            {
                // Any exception while replacing the note is returned as a 500 with its message.
                return StatusCode(500, new { success = false, error = ex.Message });
            }
        }
        #endregion Admin Actions

        [AreaAttribute(AreaNames.ADMIN)]
        public IActionResult GetLicence()
        {
            try
            {
                // Delimiter used to split the comma-separated licence response.
                char d = new[] { ',' }[0];

                // The plaintext is the store domain, SKU, version and creation date joined by
                // commas, passed with a passphrase to MyCrypto.EncryptStringAES.
                var key = MyCrypto.EncryptStringAES(MyCrypto.ExtractDomain(_webHelper.GetStoreLocation()) + "," + ModuleSku + "," + Ver + "," + ModuleCreation.ToShortDateString(), "LICENCE_PASSPHRASE_PLACEHOLDER");

                // URL-encoding keeps the encrypted value intact as a query-string parameter.
                var modulecrypt = System.Web.HttpUtility.UrlEncode(key);

                Uri address = new Uri("https://www.teldelor.gr/erpapi/GetNopLicense?module=" + modulecrypt);

                // Get returns the response body, or the exception message if the request fails.
                string webcontent = Get(address.AbsoluteUri);

                var w = webcontent.Split(d);

                // The first comma-separated field is checked as the activation key, and the full
                // array is returned to the caller.
                _LicenceType = MyCrypto.Check(_webHelper.GetStoreLocation(), ModuleSku, Ver, w[0]);

                return Json(w);
            }
            catch (Exception) { return Json(new[] { "0000-0000-0000", "Error Getting License" }); }
        }

        [NonAction]
        public string Get(string uri)
        {
            try
            {
                // Issues a synchronous GET with gzip and deflate decompression enabled and reads
                // the entire body as one string.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.AutomaticDecompression = DecompressionMethods.GZip |
                                             DecompressionMethods.Deflate;
                using HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                using var stream = resp.GetResponseStream();
                using var sr     = new StreamReader(stream);
                return sr.ReadToEnd();
            }
            catch (Exception err)
            {
                // Failures are returned as the exception message instead of being thrown.
                return err.Message;
            }
        }


    }
}
