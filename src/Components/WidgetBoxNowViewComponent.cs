/*
 * Renders the admin shipment-details button area for an order shipment, filling one view with one
 * of four model shapes chosen from the order's shipping method and its order notes. It checks the
 * shipping method first, then looks for a label note with a stored download to expose its URL.
 * Failing that, it parses a locker note of the form "BoxNow Locker ID:|id|..." to prefill a
 * delivery request with the warehouse location from settings. LockerID carries sentinels: "-1"
 * means another carrier, and "0" means no usable locker was found.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Shipping.BoxNow.Models.Order;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Plugin.Shipping.BoxNow.Components
{
    [ViewComponent(Name = "WidgetBoxNow")]
    public class WidgetBoxNowViewComponent : NopViewComponent
    {
        private readonly IOrderService _orderService;
        private readonly IDownloadService _downloadService;

        /// <summary>
        /// Supplies WareHouseLocationString, which every model that can start a delivery carries as
        /// LocationId.
        /// </summary>
        private readonly BoxNowSettings _boxNowSettings;

        public WidgetBoxNowViewComponent(IOrderService orderService , IDownloadService downloadService , BoxNowSettings boxNowSettings)
        {
            _orderService = orderService;
            _downloadService = downloadService;
            _boxNowSettings = boxNowSettings;
        }

        /// <summary>
        /// Only the admin shipment-details buttons zone produces output; every other zone returns
        /// null.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (widgetZone == AdminWidgetZones.OrderShipmentDetailsButtons)
            {
                bool HasLabel = true;

                // The explicit cast throws InvalidCastException if this zone is invoked with
                // anything other than the admin ShipmentModel.
                Web.Areas.Admin.Models.Orders.ShipmentModel shipmentModel = (Web.Areas.Admin.Models.Orders.ShipmentModel)additionalData;

                BoxNowShipmentDetailsModel shipmentDetails = new BoxNowShipmentDetailsModel();

                var order = await _orderService.GetOrderByIdAsync(shipmentModel.OrderId);

                // The comparison is exact and case-sensitive, so any other spelling of the method
                // name is treated as another carrier.
                if (order.ShippingMethod != "BoxNow")//not Boxnow show empty
                {
                    // LockerID "-1" tells the view the order does not use this courier; no
                    // shipment id is passed.
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "-1", OrderID = shipmentModel.OrderId });
                }

                var Ordernotes = await _orderService.GetOrderNotesByOrderIdAsync(shipmentModel.OrderId);

                // The note text embeds the shipment id, so a label note belongs to one shipment of
                // the order; the first matching note wins.
                var labelNote = Ordernotes.FirstOrDefault(c => c.Note.Contains($"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{shipmentModel.Id}"));

                if(labelNote == null)
                    HasLabel = false;

                // A label note whose DownloadId is 0 has no stored file, so the code falls through
                // to the locker path as if no label existed.
                if (labelNote != null)
                    if(labelNote.DownloadId == 0)
                        HasLabel = false;

                if (HasLabel)//download link exists!!!
                {
                    // Reached only when labelNote is non-null with a nonzero DownloadId, per the
                    // two checks above.
                    var download = await _downloadService.GetDownloadByIdAsync(labelNote.DownloadId);

                    var url = download.DownloadUrl;

                    // With a label, the model carries the parcel URL and no locker or location
                    // data.
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { ParcelUrl = url, ShippmentId = shipmentModel.Id , OrderID = shipmentModel.OrderId });
                }

                // Matches the note format written by BoxNowController.SetOrderLocker.
                var lockerNote = Ordernotes.FirstOrDefault(c => c.Note.Contains("BoxNow Locker ID:|"));

                // With no locker note, LockerID "0" still lets the view offer a delivery with the
                // default compartment size "1".
                if (lockerNote == null)
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "0", OrderID = shipmentModel.OrderId, CompartmentSize = "1", LocationId = _boxNowSettings.WareHouseLocationString , ShippmentId = shipmentModel.Id });

                // Example: "BoxNow Locker ID:|1234|Name , ..." splits so that parts[1] is "1234",
                // giving locker 1234.
                var parts = lockerNote.Note.Split('|');

                var lockerId = 1;
                // The length check guards parts[1]; TryParse always assigns lockerId, so the
                // initial 1 never reaches the model.
                var success = parts.Length > 1 && int.TryParse(parts[1] , out lockerId);

                if (success)
                {
                    shipmentDetails.LockerID = lockerId.ToString();
                    shipmentDetails.OrderID = shipmentModel.OrderId;
                    // The compartment size is fixed at "1" in every delivery-ready model this
                    // component builds.
                    shipmentDetails.CompartmentSize = "1";
                    shipmentDetails.LocationId = _boxNowSettings.WareHouseLocationString;
                    shipmentDetails.ShippmentId = shipmentModel.Id;

                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", shipmentDetails);
                }
                else
                {
                    // A locker note whose second segment is not an integer gets the same model as
                    // a missing note.
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "0", OrderID = shipmentModel.OrderId, CompartmentSize = "1", LocationId = _boxNowSettings.WareHouseLocationString, ShippmentId = shipmentModel.Id });
                }

            }

            return null;
        }
    }
}
