using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Shipping.BoxNow.Models.Order;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Shipping.BoxNow.Components
{
    [ViewComponent(Name = "WidgetBoxNow")]
    public class WidgetBoxNowViewComponent : NopViewComponent
    {
        private readonly IOrderService _orderService;
        private readonly IDownloadService _downloadService;

        private readonly BoxNowSettings _boxNowSettings;

        public WidgetBoxNowViewComponent(IOrderService orderService , IDownloadService downloadService , BoxNowSettings boxNowSettings)
        {
            _orderService = orderService;
            _downloadService = downloadService;
            _boxNowSettings = boxNowSettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (widgetZone == "admin_order_shipment_details_buttons")
            {
                bool HasLabel = true;

                Web.Areas.Admin.Models.Orders.ShipmentModel shipmentModel = (Web.Areas.Admin.Models.Orders.ShipmentModel)additionalData;

                BoxNowShipmentDetailsModel deliveryRequest = new BoxNowShipmentDetailsModel();

                var order = await _orderService.GetOrderByIdAsync(shipmentModel.OrderId);

                if (order.ShippingMethod != "BoxNow")//not Boxnow show empty
                {
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "-1", OrderID = shipmentModel.OrderId });
                }

                var Ordernotes = await _orderService.GetOrderNotesByOrderIdAsync(shipmentModel.OrderId);

                var Map = Ordernotes.FirstOrDefault(c => c.Note.Contains($"Το PDF ετικέτας από το BoxNow είναι διαθέσιμο , Αποστολή :{shipmentModel.Id}"));

                if(Map == null)
                    HasLabel = false;

                if (Map != null)
                    if(Map.DownloadId == 0)
                        HasLabel = false;

                if (HasLabel)//download link exists!!!
                {
                    var download = await _downloadService.GetDownloadByIdAsync(Map.DownloadId);

                    var url = download.DownloadUrl;

                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { ParcelUrl = url, ShippmentId = shipmentModel.Id , OrderID = shipmentModel.OrderId });
                }

                var mapping = Ordernotes.FirstOrDefault(c => c.Note.Contains("BoxNow Locker ID:|"));

                if (mapping == null)
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "0", OrderID = shipmentModel.OrderId, CompartmentSize = "1", LocationId = _boxNowSettings.WareHouseLocationString , ShippmentId = shipmentModel.Id });

                var parts = mapping.Note.Split('|');

                var e = 1;
                var success = parts.Length > 1 && int.TryParse(parts[1] , out e);

                if (success)
                {
                    deliveryRequest.LockerID = e.ToString();
                    deliveryRequest.OrderID = shipmentModel.OrderId;
                    deliveryRequest.CompartmentSize = "1";
                    deliveryRequest.LocationId = _boxNowSettings.WareHouseLocationString;
                    deliveryRequest.ShippmentId = shipmentModel.Id;

                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", deliveryRequest);
                }
                else
                {
                    return View("~/Plugins/Shipping.BoxNow/Views/Order/ShipmentDetails.cshtml", new BoxNowShipmentDetailsModel() { LockerID = "0", OrderID = shipmentModel.OrderId, CompartmentSize = "1", LocationId = _boxNowSettings.WareHouseLocationString, ShippmentId = shipmentModel.Id });
                }

            }

            return null;
        }
    }
}
