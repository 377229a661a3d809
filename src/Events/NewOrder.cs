/*
 * When an order is placed, reads the current customer's "CurrentLocker" attribute as a JSON
 * string. For orders whose shipping method is "BoxNow", it turns that string into a
 * customer-visible order note giving the locker id, name and pickup address, and then clears the
 * attribute. Any failure while deserializing or storing is logged at information level with the
 * raw string, and order placement itself goes on. The locker comes from the work context's current
 * customer, not from the order's customer record.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Plugin.Shipping.BoxNow.DTOs;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Services.Logging;


namespace Nop.Plugin.Shipping.BoxNow.Events
{
    public class NewOrder : IConsumer<OrderPlacedEvent>
    {
        private readonly IWorkContext _workContext;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;

        public NewOrder(IWorkContext workContext, IGenericAttributeService genericAttributeService, IOrderService orderService, ILogger logger)
        {
            _workContext = workContext;
            _genericAttributeService = genericAttributeService;
            _orderService = orderService;
            _logger = logger;
        }
       
        
        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var lockerstring =
                await _genericAttributeService.GetAttributeAsync<string>(customer, "CurrentLocker");
            // Returns early when no locker was saved or the method name is not exactly "BoxNow";
            // in the second case the attribute is left in place for a later order.
            if (string.IsNullOrEmpty(lockerstring) || eventMessage.Order.ShippingMethod != "BoxNow") return;
            try
            {
                // A JSON "null" gives a null locker, so the property reads below throw and end in
                // the catch.
                var locker = JsonSerializer.Deserialize<BoxLockerDto>(lockerstring);

                // Pipes separate the id from the name, e.g. "BoxNow Locker ID:|L1|Name , ...".
                var orderNote = new OrderNote()
                {
                    DisplayToCustomer = true,
                    Note = @$"BoxNow Locker ID:|{locker.locker_id}|{locker.locker_name} , Διέυθυνση παραλαβής:{locker.locker_address}",
                    OrderId = eventMessage.Order.Id,
                    CreatedOnUtc = DateTime.UtcNow
                };
                await _orderService.InsertOrderNoteAsync(orderNote);
                await _orderService.UpdateOrderAsync(eventMessage.Order);
                // Saving null clears the selection only after the note was inserted, so a failed
                // note keeps the locker for a retry.
                await _genericAttributeService.SaveAttributeAsync<string>(customer, "CurrentLocker", null);
            }
            catch (Exception ex)
            {
                // The raw attribute string goes into the log so a malformed value can be
                // inspected.
                await _logger.InformationAsync("BoxNow Plugin fail to store lockerId to order notes " + lockerstring, ex, customer);
            }
        }
    }
}
