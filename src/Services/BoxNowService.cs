/*
 * Sends orders to the BoxNow courier API and prices BoxNow shipping for the store. Connect reuses
 * the bearer token kept in the plugin settings, or fetches and saves a new one. Each API method
 * calls Connect first and then sends the token from settings. CreateDeliveryAsync builds a
 * delivery request from the store's origin address, the order and the shipment, then fetches a PDF
 * label for each parcel through GetLabelsAsync, which records the label as a download and a hidden
 * order note; CancelParcel later deletes that note. isAllowedCountry must run before
 * GetShippingCost and GetShippingDescription, because it stores the zone they read.
 */
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Plugin.Shipping.BoxNow.DTOs;
using Nop.Plugin.Shipping.BoxNow.DTOs.Response;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using RestSharp;
using RestSharp.Authenticators;
using Microsoft.AspNetCore.Hosting;

namespace Nop.Plugin.Shipping.BoxNow.Services
{
    /// <summary>
    /// Holds per-instance state, the token copy and the current zone, so GetShippingCost and
    /// GetShippingDescription answer for whatever the last isAllowedCountry call on this same
    /// instance stored.
    /// </summary>
    public class BoxNowService
    {

        /// <summary>
        /// Copies of the token, its UTC creation time and its lifetime in seconds, reloaded from
        /// settings on every Connect call. IsTokenExpired reads _tokenExpiresIn, so while it is
        /// still the initial 0, any token counts as expired.
        /// </summary>
        private string _accessToken;
        private DateTime _tokenCreated;
        private int _tokenExpiresIn = 0;
        private readonly CurrencySettings _currencySettings;
        private readonly ICountryService _countryService;
        private readonly ICurrencyService _currencyService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly IMeasureService _measureService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IShippingService _shippingService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IWorkContext _workContext;
        private readonly BoxNowSettings _boxnowSettings;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ISettingService _settingService;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IWebHelper _webHelper;
        private readonly IDownloadService _downloadService;
        private readonly ShippingSettings _shippingSettings;
        private readonly IAddressService _addressService;
        private readonly IShipmentService _shipmentService;
        /// <summary>
        /// Result of the last IsLicOk check.
        /// </summary>
        private LicType _LicenceType;
        /// <summary>
        /// ModuleSku and Ver go to MyCrypto.Check in IsLicOk, together with the store location and
        /// the activation code from settings.
        /// </summary>
        private readonly string ModuleSku = "NC-SW-017";
        private readonly string Ver = "4.9";
        private readonly DateTime ModuleCreation = new DateTime(2026, 01, 01);

        private readonly IShippingZoneService _shippingZoneService;
        /// <summary>
        /// Zone stored by the last isAllowedCountry call, or null; GetShippingCost and
        /// GetShippingDescription fall back to plugin-wide settings when it is null.
        /// </summary>
        private BoxNowShippingZone _currentZone;
        public BoxNowService(CurrencySettings currencySettings,
            ICountryService countryService,
            ICurrencyService currencyService,
            ILocalizationService localizationService,
            ILogger logger,
            IMeasureService measureService,
            IOrderTotalCalculationService orderTotalCalculationService,
            IShippingService shippingService,
            IStateProvinceService stateProvinceService,
            IWorkContext workContext,
            BoxNowSettings boxnowSettings,
            IGenericAttributeService genericAttributeService,
            ISettingService settingService,
            IOrderService orderService,
            IProductService productService,
            IWebHostEnvironment webHostEnvironment,
            IWebHelper webHelper,
            IDownloadService downloadService,
            ShippingSettings shippingSettings,
            IAddressService addressService,
            IShipmentService shipmentService,
            IShippingZoneService shippingZoneService)
        {
            _currencySettings = currencySettings;
            _countryService = countryService;
            _currencyService = currencyService;
            _localizationService = localizationService;
            _logger = logger;
            _measureService = measureService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _shippingService = shippingService;
            _stateProvinceService = stateProvinceService;
            _workContext = workContext;
            _boxnowSettings = boxnowSettings;
            _genericAttributeService = genericAttributeService;
            _settingService = settingService;
            _orderService = orderService;
            _productService = productService;
            _webHostEnvironment = webHostEnvironment;
            _webHelper = webHelper;
            _downloadService = downloadService;
            _shippingSettings = shippingSettings;
            _addressService = addressService;
            _shipmentService = shipmentService;
            _shippingZoneService = shippingZoneService;
        }

        /// <summary>
        /// Returns Success true with the parcels on a 200 answer, and Success false with errors on
        /// a 400 answer. Returns null when Connect gives false or any other status comes back.
        /// Throws NopException when no origin address or API URL is configured.
        /// </summary>
        public async Task<BoxNowDeliveryResult?> CreateDeliveryAsync(BoxNowDeliveryRequest deliveryRequest)
        {
            // Connect refreshes the token stored in settings if it has expired; the Authorization
            // header below reads it from there.
            if (await Connect())
            {
                // An id of 0 means no shipping origin address has been chosen in the store's
                // shipping settings.
                var originAddressId = _shippingSettings.ShippingOriginAddressId;
                if (originAddressId == 0)
                    throw new NopException("Δεν έχεις ορίσει την διέυθυνση αποστολής απο τις γενικές παραμέτρους");

                var originAddress = await _addressService.GetAddressByIdAsync(originAddressId);

                if (originAddress == null)
                    throw new NopException("Δεν έχεις ορίσει την διέυθυνση αποστολής απο τις γενικές παραμέτρους");

                // The sender is the store's origin address. Its country is always sent as GR, and
                // its locker or location id comes from the request.
                var origin = new BoxNowOrigin()
                {
                    contactNumber = originAddress.PhoneNumber,
                    contactEmail = originAddress.Email,
                    contactName = originAddress.LastName + " " + originAddress.FirstName,
                    name = originAddress.LastName + " " + originAddress.FirstName,
                    title = originAddress.Company,
                    addressLine1 = originAddress.Address1,
                    country = "GR",
                    postalCode = originAddress.ZipPostalCode,
                    locationId = deliveryRequest.LocationId
                };
                //Call the API
                var url = _boxnowSettings.ApiUrl;
                if (url == null)
                    throw new NopException("Δεν έχεις ορίσει το BOX NOW End Point URL");
                var client = new RestClient(url);
                // Each call appends its endpoint path to the configured base URL.
                var request = new RestRequest("/api/v1/delivery-requests", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + _boxnowSettings.AccessToken);
                // CountryId must have a value; reading .Value on a null id throws
                // InvalidOperationException before any request is sent.
                var deliveryCountry = await _countryService.GetCountryByIdAsync(deliveryRequest.DeliveryAddress.CountryId.Value);
                // Numbers are sent in international form. A number without the prefix is given it,
                // so "6912345678" becomes "+306912345678"; an address without one is sent without.
                // This changes the caller's address object in place.
                if (deliveryRequest.DeliveryAddress.PhoneNumber?.StartsWith("+30") == false)
                {
                    deliveryRequest.DeliveryAddress.PhoneNumber = "+30"+ deliveryRequest.DeliveryAddress.PhoneNumber;
                }
                // The recipient's name goes into three fields as last name then first name, and
                // the chosen locker id is sent as the destination locationId.
                var boxnowdestination = new BoxNowDestination()
                {
                    contactNumber = deliveryRequest.DeliveryAddress.PhoneNumber,
                    contactEmail = deliveryRequest.DeliveryAddress.Email,
                    contactName = deliveryRequest.DeliveryAddress.LastName + " " + deliveryRequest.DeliveryAddress.FirstName,
                    title = deliveryRequest.DeliveryAddress.LastName + " " + deliveryRequest.DeliveryAddress.FirstName,
                    name = deliveryRequest.DeliveryAddress.LastName + " " + deliveryRequest.DeliveryAddress.FirstName,
                    addressLine1 = deliveryRequest.DeliveryAddress.Address1,
                    addressLine2 = deliveryRequest.DeliveryAddress.Address2,
                    postalCode = deliveryRequest.DeliveryAddress.ZipPostalCode,
                    country = deliveryCountry.TwoLetterIsoCode,
                    locationId = deliveryRequest.LockerID.ToString()
                };
                // These order lines serve only to work out the shipment's share of the order total
                // below.
                IList<OrderItem> orderItems = await _orderService.GetOrderItemsAsync(deliveryRequest.Order.Id);
                var payment = "prepaid";
                // Cash on delivery applies only to an order not yet marked Paid whose payment
                // method system name is exactly Payments.CashOnDelivery; every other order,
                // including a COD order already paid, is sent as prepaid.
                if (deliveryRequest.Order.PaymentStatus != PaymentStatus.Paid && deliveryRequest.Order.PaymentMethodSystemName == "Payments.CashOnDelivery")
                    payment = "cod";
               
                // Appending the shipment id gives each shipment of an order its own order number;
                // custom number 1001 with shipment 7 gives 1001-7.
                var orderIdent =deliveryRequest.Order.CustomOrderNumber+"-"+ deliveryRequest.ShippmentId.ToString();
                // invoiceValue is always the full order total. F2 formats two decimals in the
                // current culture, and the Replace turns a decimal comma into a point, so 12,50
                // becomes 12.50.
                var price = deliveryRequest.Order.OrderTotal.ToString("F2").Replace(",", ".");
                // A shipment collects its items' share of the order total, so an order split into
                // several shipments is not charged in full on each; one shipment of every item
                // collects the whole total.
                var shipmentItems = await _shipmentService.GetShipmentItemsByShipmentIdAsync(deliveryRequest.ShippmentId);
                var itemsValue = orderItems.Sum(i => i.PriceInclTax);
                // Each shipped line counts its line price times the shipped fraction of its
                // quantity. Example: line A at 60 for 3 units and line B at 20 for 1 unit give
                // itemsValue 80; a shipment holding 1 unit of A gives 60*1/3 = 20.
                var shippedValue = shipmentItems.Sum(s => orderItems.Where(i => i.Id == s.OrderItemId).Sum(i => i.PriceInclTax * s.Quantity / i.Quantity));
                // Continuing the example with an order total of 100, the amount is 100*20/80 =
                // 25.00, so anything in the total beyond the items is split in the same ratio.
                // When the items are worth 0, the full total is used, which also avoids a division
                // by zero.
                var toCollect = itemsValue == 0 ? deliveryRequest.Order.OrderTotal : Math.Round(deliveryRequest.Order.OrderTotal * shippedValue / itemsValue, 2);
                // Every request asks for same-day service and uses the custom order number as its
                // description.
                var body = new DeliveryRequestDto
                {
                    typeOfService= "same-day",
                    description = deliveryRequest.Order.CustomOrderNumber,
                    orderNumber = orderIdent,
                    invoiceValue = price,
                    paymentMode = payment,
                    amountToBeCollected = toCollect.ToString("F2").Replace(",", "."),
                    origin = origin,
                    destination = boxnowdestination,
                    items = await GetShippmentItems(deliveryRequest.ShippmentId,deliveryRequest.CompartmentSize),
                };
                // Null properties are left out of the JSON. The encoder allows all Unicode ranges,
                // so Greek names and addresses are written as plain characters rather than escape
                // sequences.
                var options = new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                    Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.All),
                    WriteIndented = true
                };
                string jsonBody = JsonSerializer.Serialize(body, options);
                // The serialized string is sent as the raw request body, matching the Content-Type
                // header set above.
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);
                IRestResponse response = await client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var deliveryResults = JsonSerializer.Deserialize<DeliveryRequestResponeDto>(response.Content);
                    // The first parcel's id is shown to the customer as the tracking number,
                    // between vertical bars.
                    var orderNote = new OrderNote
                    {
                        OrderId = deliveryRequest.Order.Id,
                        CreatedOnUtc = DateTime.UtcNow,
                        DisplayToCustomer = true,
                        Note = $"Δημιουργήθηκε νέα αποστολή BoxNow με Tracking Number |{deliveryResults.Parcels[0].Id}|"
                    };
                    await _orderService.InsertOrderNoteAsync(orderNote);
                    // A label failure for one parcel is caught, so the other parcels are still
                    // tried and the delivery still counts as created. That parcel's ParcelUrl then
                    // holds a Greek failure message instead of a URL.
                    foreach (var parcel in deliveryResults.Parcels) {
                        try
                        {
                            var voucer = await GetLabelsAsync(parcel.Id, deliveryRequest.Order, deliveryRequest.ShippmentId);
                            // An empty result from GetLabelsAsync leaves ParcelUrl as the courier
                            // returned it.
                            if (!string.IsNullOrEmpty(voucer))
                                parcel.ParcelUrl = voucer;
                        }
                        catch (Exception ex)
                        {
                            parcel.ParcelUrl = "Δεν μπορέσαμε να κατεβάζουμε την ετικέτα";
                        }
                    }
                    return new BoxNowDeliveryResult
                    {
                        Success = true,
                        Parcels = deliveryResults.Parcels
                    };
                }
                else
                {
                    // Only a 400 error body is parsed and turned into a result; any other status
                    // gives null.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // Schema errors from the body are returned when present; otherwise the
                        // single error code is mapped to a message.
                        var deliveryResults = JsonSerializer.Deserialize<ResponseErrorDto>(response.Content);
                        return new BoxNowDeliveryResult
                        {
                            Success = false,
                            Errors = deliveryResults.JsonSchemaErrors ?? new()
                            {
                                GetBadRequestDescrition(deliveryResults.Code)
                            }
                        };
                    }
                }

            }
            return null;
        }
        /// <summary>
        /// Cancels the courier parcel whose id is stored as the shipment's TrackingNumber. Returns
        /// ok on 200, a mapped message on 400, and error when Connect gives false or any other
        /// status comes back.
        /// </summary>
        public async Task<string> CancelParcel(int shippmentId)
        {
            if (await Connect())
            {
                //Call the API
                var url = _boxnowSettings.ApiUrl;
                if (url == null)
                    throw new NopException("Δεν έχεις ορίσει το BOX NOW End Point URL");

                // The shipment is expected to exist: a null result throws NullReferenceException
                // when its TrackingNumber is read for the path, as in /api/v1/parcels/{id}:cancel.
                var shipment = await _shipmentService.GetShipmentByIdAsync(shippmentId);
                var client = new RestClient(url);
                var request = new RestRequest("/api/v1/parcels/"+ shipment.TrackingNumber+":cancel", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + _boxnowSettings.AccessToken);
                IRestResponse response = await client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {                   
                    var notes = await _orderService.GetOrderNotesByOrderIdAsync(shipment.OrderId);
                    // The text matched here must equal the note text written by GetLabelsAsync for
                    // this shipment id. Only the first matching note is deleted, which removes the
                    // hidden label link from the order.
                    var note = notes.FirstOrDefault(c => c.Note.Contains($"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{shippmentId}"));
                    if (note != null)
                        await _orderService.DeleteOrderNoteAsync(note);
                    return "ok";
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var deliveryResults = JsonSerializer.Deserialize<ResponseErrorDto>(response.Content);
                    return GetBadRequestDescrition(deliveryResults.Code);
                }

            }
            return "error";
        }
        /// <summary>
        /// Downloads one parcel's PDF label, saves it under the web root, registers it as a
        /// download linked to a hidden order note, and returns its public URL. Returns an empty
        /// string when Connect gives false or no label bytes arrive.
        /// </summary>
        public async Task<string> GetLabelsAsync(string labelsid, Order order, int shippmentId)
        {
            if (await Connect())
            {

                var url = _boxnowSettings.ApiUrl;
                if (url == null)
                    throw new NopException("Δεν έχεις ορίσει το BOX NOW End Point URL");

                // Δημιουργία του REST client
                var client = new RestClient(url);

                // Δημιουργία του HTTP GET request
                var request = new RestRequest("/api/v1/parcels/"+ labelsid + "/label.pdf", Method.GET);

                // Προσθήκη των απαραίτητων headers
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + _boxnowSettings.AccessToken);

                // Κάνουμε το request και λαμβάνουμε το response
                var labelResponse = client.Execute(request);
                // Only a 200 answer is a label; an error body is never saved as one.
                var response = labelResponse.StatusCode == HttpStatusCode.OK ? labelResponse.RawBytes : null;
                if (response != null && response.Length > 0)
                {
                    // Ορίστε το όνομα του αρχείου και τη διαδρομή αποθήκευσης 
                    var fileName = "boxnow_" + labelsid + ".pdf";
                    // The file goes into the files/exportimport folder of the web root, named
                    // after the parcel id. FileMode.Create overwrites an earlier label for the
                    // same parcel.
                    var filePath = Path.Combine(_webHostEnvironment.WebRootPath, "files", "exportimport", fileName);

                    // Αποθηκεύουμε το αρχείο PDF στο μονοπάτι αυτό
                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        await fs.WriteAsync(response, 0, response.Length);
                    }

                    Console.WriteLine("Το PDF αποθηκεύτηκε επιτυχώς στο " + filePath);
                    // The URL is the store location plus the same relative path, so the file is
                    // served straight from the web root.
                    var fileUrl = string.Format("{0}files/exportimport/{1}", _webHelper.GetStoreLocation(), fileName);
                    // The download record only points at that URL; no file bytes are stored with
                    // it.
                    var download = new Nop.Core.Domain.Media.Download
                    {
                        DownloadGuid = Guid.NewGuid(),
                        UseDownloadUrl = true,
                        DownloadUrl = fileUrl,
                        DownloadBinary = null,
                        ContentType = "application/pdf",
                        Filename =  "boxnow_" + labelsid + ".pdf",
                        Extension = ".pdf",
                        IsNew = true
                    };
                    await _downloadService.InsertDownloadAsync(download);
                    // CancelParcel finds this note by its exact text, so its wording and the
                    // shipment id format must stay in step with that search.
                    var orderNote = new Nop.Core.Domain.Orders.OrderNote
                    {
                        OrderId = order.Id,
                        Note = $"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{shippmentId}",
                        DisplayToCustomer = false,
                        DownloadId= download.Id,
                        CreatedOnUtc = DateTime.UtcNow
                    };
                    await _orderService.InsertOrderNoteAsync(orderNote);
                    return fileUrl;
                }
                else
                {
                    Console.WriteLine("Δεν ελήφθη έγκυρη απάντηση ή το αρχείο είναι κενό.");
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the current zone's values when isAllowedCountry stored one, and the plugin-wide
        /// settings otherwise. A threshold of 0 means there is no free shipping; otherwise only a
        /// total strictly above the threshold ships free. Example: with threshold 50 and cost 3, a
        /// total of 60 gives 0 and a total of exactly 50 gives 3.
        /// </summary>
        public  decimal GetShippingCost(decimal totalOrder)
        {
            if (_currentZone != null)
            {
                if (_currentZone.FreeDeliveryThreshold == decimal.Zero)
                { 
                    return _currentZone.ShippingCost;
                }
                else if(totalOrder > _currentZone.FreeDeliveryThreshold)
                {
                    return Decimal.Zero;
                }
                else
                    return _currentZone.ShippingCost;
            }
            else
            {
                if (_boxnowSettings.FreeShipping == decimal.Zero)
                {
                    return _boxnowSettings.ShippingCost;
                }
                else if (totalOrder > _boxnowSettings.FreeShipping)
                {
                    return Decimal.Zero;
                }
                else
                    return _boxnowSettings.ShippingCost;
            }
            
        }

        /// <summary>
        /// A zone with an empty or missing description falls back to the plugin-wide description.
        /// </summary>
        public  string GetShippingDescription() {
            if (_currentZone != null && !string.IsNullOrEmpty(_currentZone.Description))
                return _currentZone.Description;
            else
                return _boxnowSettings.Description;
        }

        /// <summary>
        /// Reads the stored token on every call, so a token saved through another instance is
        /// reused. Returns true when the token is still valid or a new one was saved, and false
        /// when login gets any status other than 200 or 400. Throws on 400 or a missing URL.
        /// </summary>
        public async Task<bool> Connect()
        {
            _accessToken = _boxnowSettings.AccessToken;
            _tokenCreated = _boxnowSettings.TokenCreated;
            _tokenExpiresIn = _boxnowSettings.TokenExpiresIn;
            if (IsTokenExpired(_tokenCreated))
            {
                //Call the API
                var url = _boxnowSettings.ApiUrl;
                if (url == null)
                    throw new NopException("Δεν έχεις ορίσει το BOX NOW End Point URL");

                var client = new RestClient(url);
                var request = new RestRequest("/api/v1/auth-sessions", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // The client credentials from settings are exchanged for a bearer token.
                var body = new AuthenticateDto
                {
                    client_id = _boxnowSettings.Clientid,
                    client_secret = _boxnowSettings.ClientSecret,
                    grant_type = "client_credentials"
                };
                request.AddJsonBody(body);
                IRestResponse loginResponse = await client.ExecuteAsync(request);
                // Only 200 stores a token, and only 400 throws. Any other status returns false, so
                // no call goes out with the expired token.
                if (loginResponse.StatusCode == HttpStatusCode.OK)
                {
                    // expires_in is a number of seconds, and IsTokenExpired compares it as such.
                    var loginResults = JsonSerializer.Deserialize<AuthenticationResponeDto>(loginResponse.Content);
                    _accessToken = loginResults.access_token;
                    _tokenCreated = DateTime.UtcNow;
                    _tokenExpiresIn = loginResults.expires_in;
                    _boxnowSettings.TokenExpiresIn = _tokenExpiresIn;
                    _boxnowSettings.TokenCreated = _tokenCreated;
                    _boxnowSettings.AccessToken = _accessToken;
                    // Saving the settings makes the new token visible to later calls, which read
                    // it from settings for their Authorization header.
                    await _settingService.SaveSettingAsync(_boxnowSettings);
                    return true;
                }
                else if (loginResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new NopException("Bad Request");
                }
                return false;
            }
            return true;

        }
        /// <summary>
        /// A token counts as expired only once strictly more than its lifetime has passed; with
        /// expires_in 3600 it is still used at exactly 3600 seconds and renewed just after.
        /// tokenCreated is compared against UTC time, which is how Connect stores it.
        /// </summary>
        public bool IsTokenExpired(DateTime tokenCreated)
        {
            return (DateTime.UtcNow - tokenCreated).TotalSeconds > _tokenExpiresIn;
        }
        /// <summary>
        /// Maps the courier's 400 error codes to Greek messages. C404 shares the P405 phone-format
        /// text. A code not listed comes back as it is, and a missing one as "error".
        /// </summary>
        private string GetBadRequestDescrition(string code){
            return new Dictionary<string, string>
            {
                {"P400","Μη έγκυρα δεδομένα αιτήματος. Βεβαιωθείτε ότι στέλνετε το αίτημα σύμφωνα με την τεκμηρίωση."}
                ,{"P401","Μη έγκυρη αναφορά τοποθεσίας προέλευσης αιτήματος. Βεβαιωθείτε ότι αναφέρετε μια έγκυρη τοποθεσία ID από το endpoint Προέλευσης ή έγκυρη διεύθυνση."}
                ,{"P402","Μη έγκυρη αναφορά τοποθεσίας προορισμού αιτήματος. Βεβαιωθείτε ότι αναφέρετε μια έγκυρη τοποθεσία ID από το endpoint Προορισμών ή έγκυρη διεύθυνση."}
                ,{"P403","Δεν επιτρέπεται η χρήση της υπηρεσίας AnyAPM-SameAPM. Επικοινωνήστε με την υποστήριξη εάν πιστεύετε ότι αυτό είναι λάθος."}
                ,{"P404","Μη έγκυρο αρχείο εισαγωγής CSV. Δείτε το περιεχόμενο του σφάλματος για επιπλέον πληροφορίες."}
                ,{"P405","Μη έγκυρος αριθμός τηλεφώνου. Βεβαιωθείτε ότι στέλνετε τον αριθμό τηλεφώνου σε πλήρη διεθνή μορφή, π.χ. +30 xx x xxx xxxx."}
                ,{"C404","Μη έγκυρος αριθμός τηλεφώνου. Βεβαιωθείτε ότι στέλνετε τον αριθμό τηλεφώνου σε πλήρη διεθνή μορφή, π.χ. +30 xx x xxx xxxx." }
                ,{"P406","Μη έγκυρο μέγεθος διαμερίσματος/δέματος. Βεβαιωθείτε ότι στέλνετε ένα από τα απαιτούμενα μεγέθη 1, 2 ή 3. Το μέγεθος είναι υποχρεωτικό όταν στέλνετε από το AnyAPM απευθείας."}
                ,{"P407","Μη έγκυρος κωδικός χώρας. Βεβαιωθείτε ότι στέλνετε τον κωδικό χώρας σε μορφή ISO 3166-1 alpha-2, π.χ. GR."}
                ,{"P408","Μη έγκυρο ποσό συλλογής. Βεβαιωθείτε ότι στέλνετε ένα ποσό στο έγκυρο εύρος (0, 5000>."}
                ,{"P409","Μη έγκυρη αναφορά συνεργάτη παράδοσης. Βεβαιωθείτε ότι αναφέρετε ένα έγκυρο ID συνεργάτη παράδοσης από το endpoint Συνεργατών Παράδοσης."}
                ,{"P410","Σύγκρουση αριθμού παραγγελίας. Προσπαθείτε να δημιουργήσετε αίτημα παράδοσης για ID παραγγελίας που έχει ήδη δημιουργηθεί. Επιλέξτε άλλο ID παραγγελίας."}
                ,{"P411","Δεν είστε επιλέξιμος για τη χρήση της μεθόδου πληρωμής Αντικαταβολή. Χρησιμοποιήστε άλλο τύπο πληρωμής ή επικοινωνήστε με την υποστήριξη."}
                ,{"P412","Δεν επιτρέπεται να δημιουργήσετε παραδόσεις επιστροφής πελάτη. Επικοινωνήστε με την υποστήριξη εάν πιστεύετε ότι αυτό είναι λάθος."}
                ,{"P413","Μη έγκυρη αναφορά τοποθεσίας επιστροφής. Βεβαιωθείτε ότι αναφέρετε μια έγκυρη τοποθεσία αποθήκης ID από το endpoint Προέλευσης ή έγκυρη διεύθυνση."}
                ,{"P415","Δεν επιτρέπεται να δημιουργήσετε παράδοση σε οικιακή διεύθυνση. Επικοινωνήστε με την υποστήριξη εάν πιστεύετε ότι αυτό είναι λάθος."}
                ,{"P416","Δεν επιτρέπεται να χρησιμοποιήσετε την αντικαταβολή για παράδοση σε οικιακή διεύθυνση. Επικοινωνήστε με την υποστήριξη εάν πιστεύετε ότι αυτό είναι λάθος."}
                ,{"P420","Το δέμα δεν είναι έτοιμο για ακύρωση. Μπορείτε να ακυρώσετε μόνο νέα, μη παραδομένα ή δέματα που δεν έχουν επιστραφεί ή χαθεί. Βεβαιωθείτε ότι το δέμα είναι σε μεταφορά και δοκιμάστε ξανά."}
                ,{"P430","Το δέμα δεν είναι έτοιμο για επιβεβαίωση AnyAPM. Το δέμα είναι πιθανώς ήδη επιβεβαιωμένο ή παραδίδεται. Επικοινωνήστε με την υποστήριξη εάν πιστεύετε ότι αυτό είναι λάθος."}
                ,{"P440","Ασαφής συνεργάτης. Ο λογαριασμός σας συνδέεται με πολλούς συνεργάτες και δεν είναι ξεκάθαρο για λογαριασμό ποιου θέλετε να εκτελέσετε αυτήν την ενέργεια. Στείλτε το header X-PartnerID με το ID του συνεργάτη που θέλετε να διαχειριστείτε."}
                ,{"P441","Μη έγκυρο header X-PartnerID. Η τιμή που δώσατε για το header X-PartnerID είναι είτε μη έγκυρη είτε αναφέρεται σε συνεργάτη στον οποίο δεν έχετε πρόσβαση. Βεβαιωθείτε ότι στέλνετε ID από το endpoint /entrusted-partners."}
                ,{"P442","Μη έγκυρη παράμετρος ορίου ερωτήματος. Το όριο του ερωτήματος για αυτό το API έχει ξεπεραστεί. Μειώστε το μέγεθος του ερωτήματός σας (το μέγιστο επιτρεπόμενο είναι 100)."}
            }.TryGetValue(code ?? string.Empty, out var text) ? text : code ?? "error";
        }
        /// <summary>
        /// Unlike GetBadRequestDescrition, the dictionary indexer throws KeyNotFoundException for
        /// an unlisted code and ArgumentNullException for null.
        /// </summary>
        private string GetForbiddenDescription(string code)
        {
            return new Dictionary<string, string>
            {
                {"X403","Ο λογαριασμός έχει απενεργοποιηθεί. Ο λογαριασμός σας έχει απενεργοποιηθεί, επικοινωνήστε με την υποστήριξη."}
                ,{"P414","Μη εξουσιοδοτημένη πρόσβαση στο δέμα. Προσπαθείτε να αποκτήσετε πρόσβαση σε πληροφορίες για δέματα που δεν σας ανήκουν. Βεβαιωθείτε ότι ζητάτε πληροφορίες για δέματα στα οποία έχετε πρόσβαση."}
            }[code];
        }
        /// <summary>
        /// Same throwing lookup as GetForbiddenDescription, over the two codes listed.
        /// </summary>
        private string GetUnavailableDescription(string code)
        {
            return new Dictionary<string, string>
            {
                {"P600","Αποτυχία επικοινωνίας με το σύστημα του locker. Έχει συμβεί κάποιο σφάλμα κατά την επικοινωνία με το σύστημα του locker. Δοκιμάστε ξανά αργότερα ή επικοινωνήστε με την υποστήριξη."}
                ,{"P610","Αποτυχία του API γεωτοποθεσίας. Έχει συμβεί κάποιο σφάλμα κατά τη μετατροπή της διεύθυνσης σε συντεταγμένες GPS. Δοκιμάστε ξανά αργότερα ή επικοινωνήστε με την υποστήριξη."}
            }[code];
        }
        /// <summary>
        /// Packs the whole shipment into one BoxNowItem. It holds the product ids and names, each
        /// followed by a newline; the value, as the sum of the lines' PriceInclTax; the weight, as
        /// the sum of ItemWeight with a missing weight counted as 0; and the caller's compartment
        /// size. Shipment items whose order item is not found are skipped.
        /// </summary>
        private async Task<List<BoxNowItem>> GetShippmentItems(int shippmentId, int compartmentSize)
        {
            var shipmentItems = await _shipmentService.GetShipmentItemsByShipmentIdAsync(shippmentId);
            var boxnowitem = new BoxNowItem();
            decimal price =0;
            decimal weight = 0;
            List<BoxItem> boxitems = new List<BoxItem>(); 
            foreach (var shipmentItem in shipmentItems)
            {
                var orderItem = await _orderService.GetOrderItemByIdAsync(shipmentItem.OrderItemId);
                if (orderItem != null)
                {
                    var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                    // Two products with ids 12 and 15 give the id text 12\n15\n.
                    boxnowitem.id += product.Id.ToString() + "\n"; 
                    boxnowitem.name += product.Name + "\n";
                    // The order line's PriceInclTax is added as it stands, once per shipment item.
                    price += orderItem.PriceInclTax;
                    weight += orderItem.ItemWeight.GetValueOrDefault();
                    boxitems.Add(new BoxItem(product.Name, product.Height, product.Width, product.Length));
                }
            }
            // Same two-decimal, point-separated format as the invoice value.
            boxnowitem.value = price.ToString("F2").Replace(",", ".");
            boxnowitem.weight = weight;
            boxnowitem.compartmentSize = compartmentSize;
            return new() { boxnowitem };
        }
        /// <summary>
        /// Returns true only when the check returns LicType.Full; the result is also kept in
        /// _LicenceType.
        /// </summary>
        public bool IsLicOk()
        {
            _LicenceType = MyCrypto.Check(_webHelper.GetStoreLocation(), ModuleSku, Ver, _boxnowSettings.ActivationCode);
            if (_LicenceType == LicType.Full)
                return true;
            return false;
        }

        /// <summary>
        /// Besides answering, this stores the country's zone in _currentZone. GetShippingCost and
        /// GetShippingDescription then use that zone, so it must be called first on the same
        /// instance. A missing or disabled zone, or any exception (which is logged), clears it, and
        /// those methods fall back to plugin-wide settings.
        /// </summary>
        public bool isAllowedCountry(int countryId)
        {
            try
            {
                // The async zone lookup is waited on synchronously, because this method is
                // synchronous.
                var zone = _shippingZoneService.GetByCountryAsync(countryId).GetAwaiter().GetResult();
                if (zone != null && zone.Enabled)
                {
                    _currentZone = zone;                   // save for GetShippingCost & GetShippingDescription
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged at information level, and the zone is then cleared below,
                // so pricing falls back to plugin-wide settings.
                _logger.InformationAsync("BoxNow Plugin fail to read the shipping zone of country " + countryId, ex).GetAwaiter().GetResult();
            }
            _currentZone = null;
            return false;
        }
    }
}
