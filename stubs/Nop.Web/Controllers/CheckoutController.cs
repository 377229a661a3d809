// Stand-in for the shop platform's checkout: builds the shipping request from the cart, lists the
// payment methods, places the order and publishes OrderPlacedEvent, then hands on to the plug-in.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Shipping;
using Nop.Web.Models.Checkout;

namespace Nop.Web.Controllers
{
    public class CheckoutController : Controller
    {
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IAddressService _addressService;
        private readonly IRepository<ShoppingCartItem> _cartRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IEnumerable<IShippingRateComputationMethod> _shippingMethods;
        private readonly IEnumerable<IConsumer<OrderPlacedEvent>> _orderPlacedConsumers;

        public CheckoutController(IWorkContext workContext, IStoreContext storeContext, IGenericAttributeService genericAttributeService, IAddressService addressService,
            IRepository<ShoppingCartItem> cartRepository, IRepository<Product> productRepository, IRepository<Order> orderRepository,
            IRepository<OrderItem> orderItemRepository, IEnumerable<IShippingRateComputationMethod> shippingMethods,
            IEnumerable<IConsumer<OrderPlacedEvent>> orderPlacedConsumers)
        {
            _workContext = workContext;
            _storeContext = storeContext;
            _genericAttributeService = genericAttributeService;
            _addressService = addressService;
            _cartRepository = cartRepository;
            _productRepository = productRepository;
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _shippingMethods = shippingMethods;
            _orderPlacedConsumers = orderPlacedConsumers;
        }

        private async Task<IList<ShoppingCartItem>> GetCartAsync(Customer customer)
        {
            return await _cartRepository.GetAllAsync(q => q.Where(c => c.CustomerId == customer.Id).OrderBy(c => c.Id));
        }

        [HttpGet]
        public async Task<IActionResult> ShippingMethod()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var request = new GetShippingOptionRequest
            {
                Items = (await GetCartAsync(customer)).Select(c => new GetShippingOptionRequest.PackageItem(c)).ToList(),
                ShippingAddress = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId ?? 0)
            };
            var options = new List<ShippingOption>();
            var errors = new List<string>();
            decimal? fixedRate = null;
            foreach (var method in _shippingMethods)
            {
                var response = await method.GetShippingOptionsAsync(request);
                options.AddRange(response.ShippingOptions);
                errors.AddRange(response.Errors);
                fixedRate = await method.GetFixedRateAsync(request);
            }
            return Json(new { options, errors, fixedRate });
        }

        [HttpGet]
        public async Task<IActionResult> PaymentMethod()
        {
            return View(await PaymentMethodModelAsync(_workContext, _storeContext, _genericAttributeService));
        }

        /// <summary>
        /// The payment methods and the customer's saved choice, for this page and the one-page checkout's.
        /// </summary>
        internal static async Task<CheckoutPaymentMethodModel> PaymentMethodModelAsync(IWorkContext workContext, IStoreContext storeContext, IGenericAttributeService genericAttributeService)
        {
            var customer = await workContext.GetCurrentCustomerAsync();
            var store = await storeContext.GetCurrentStoreAsync();
            var saved = await genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, store.Id);
            var model = new CheckoutPaymentMethodModel();
            // The three methods are fixed in this stub; nopCommerce lists the payment plug-ins
            // that are active for the store.
            model.PaymentMethods.Add(new() { PaymentMethodSystemName = "Payments.Manual", Name = "Credit card", Description = "Pay by credit card" });
            model.PaymentMethods.Add(new() { PaymentMethodSystemName = "Payments.CashOnDelivery", Name = "Cash on delivery", Description = "Pay when the parcel arrives" });
            model.PaymentMethods.Add(new() { PaymentMethodSystemName = "Payments.CheckMoneyOrder", Name = "Check / money order", Description = "Pay by check or money order" });
            (model.PaymentMethods.FirstOrDefault(m => m.PaymentMethodSystemName == saved) ?? model.PaymentMethods[0]).Selected = true;
            return model;
        }

        [HttpPost]
        public async Task<IActionResult> Confirm(string paymentMethod)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            var shippingOption = await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, store.Id);
            // The order is built directly here: the total is the shipping rate plus price times
            // quantity, with no tax, discount or payment processing. nopCommerce places orders
            // through IOrderProcessingService.PlaceOrderAsync.
            var order = new Order
            {
                CustomerId = customer.Id,
                ShippingAddressId = customer.ShippingAddressId,
                ShippingMethod = shippingOption?.Name,
                PaymentMethodSystemName = paymentMethod,
                PaymentStatus = PaymentStatus.Pending,
                OrderTotal = shippingOption?.Rate ?? 0,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _orderRepository.InsertAsync(order);
            foreach (var item in await GetCartAsync(customer))
            {
                var product = await _productRepository.GetByIdAsync(item.ProductId);
                order.OrderTotal += product.Price * item.Quantity;
                await _orderItemRepository.InsertAsync(new OrderItem
                {
                    OrderId = order.Id, ProductId = product.Id, Quantity = item.Quantity,
                    PriceInclTax = product.Price * item.Quantity, ItemWeight = product.Weight * item.Quantity
                });
            }
            order.CustomOrderNumber = order.Id.ToString();
            await _orderRepository.UpdateAsync(order);

            // This stub calls consumers directly, so an exception in one skips the rest and fails
            // the request; nopCommerce publishes through IEventPublisher, which logs a consumer's
            // exception and goes on.
            foreach (var consumer in _orderPlacedConsumers)
                await consumer.HandleEventAsync(new OrderPlacedEvent(order));
            // The cart is left as it was, whereas nopCommerce clears it once the order is placed.
            return Json(new { orderId = order.Id });
        }
    }
}
