/*
 * Acts as a global MVC result filter that edits the payment method list just before it is
 * rendered. It does this when the customer's saved shipping option for the current store is named
 * "BoxNow" and BoxNowSettings.HidePayments lists payment system names. Two actions are handled
 * with the same logic: RealOnePageCheckout.GetPaymentMethods, whose model sits in a JsonResult,
 * and Checkout.PaymentMethod, whose model sits in a ViewResult. If the zone service reports that
 * cash on delivery is not enabled for the customer's shipping address, the listed methods are
 * removed; otherwise they are relabelled. Async services are waited on with .Result because
 * OnResultExecuting is synchronous.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services.Common;
using Nop.Web.Models.Checkout;

namespace Nop.Plugin.Shipping.BoxNow.Filters
{
    public class PaymentFilters : ActionFilterAttribute
    {
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// HidePayments is a comma-separated list of payment system names, matched exactly and
        /// case-sensitively.
        /// </summary>
        private readonly BoxNowSettings _boxNowSettings;
        private readonly IShippingZoneService _shippingZoneService;

        public PaymentFilters(IGenericAttributeService genericAttributeService,
            IWorkContext workContext,
            IStoreContext storeContext,
            BoxNowSettings boxNowSettings,
            IShippingZoneService shippingZoneService)
        {
            _genericAttributeService = genericAttributeService;
            _workContext = workContext;
            _storeContext = storeContext;
            _boxNowSettings = boxNowSettings;
            _shippingZoneService = shippingZoneService;
        }
        
      
        
        /// <summary>
        /// Runs after the action has built its result but before it executes, so changes to the
        /// model reach the JSON or the rendered view.
        /// </summary>
        public override void OnResultExecuting(ResultExecutingContext context)
        {
            // Matches on controller and action names only; requests to any other action go
            // straight to the base call.
            if (context.ActionDescriptor is ControllerActionDescriptor controllerAction &&
                controllerAction.ControllerName == "RealOnePageCheckout" &&
                controllerAction.ActionName == "GetPaymentMethods")
            {
                var customer = _workContext.GetCurrentCustomerAsync().Result;
                // Determine allowed shipping zone countries containing the selected method with COD enabled
                bool codAllowedForZoneCountry = false;
                // The COD check runs before the shipping option is known, so it is made on every
                // matching request, even those not using BoxNow.
                if (_shippingZoneService.IsCodPaymentEnabledForShippingAddressAsync(customer.ShippingAddressId).Result)
                {
                    codAllowedForZoneCountry = true;
                }

                // Reads the shipping option saved for the current store.
                var selectedShippingOption = _genericAttributeService.GetAttributeAsync<ShippingOption>(
                        customer,
                        NopCustomerDefaults.SelectedShippingOptionAttribute,
                        _storeContext.GetCurrentStoreAsync().Result.Id)
                    .Result;

                // Null when the customer has saved no shipping option for this store; the list is
                // then left as it is.
                if (selectedShippingOption != null)
                {
                    if (selectedShippingOption.Name == "BoxNow" && !string.IsNullOrEmpty(_boxNowSettings.HidePayments))
                    {
                        // Split does not trim, so "A,B" gives ["A","B"], but "A, B" gives ["A","
                        // B"], and " B" matches no system name.
                        var paymentNames = _boxNowSettings.HidePayments.Split(',');
                        if (context.Result is JsonResult jsonResult)
                        {
                            if (jsonResult.Value is CheckoutPaymentMethodModel paymentMethodModel &&
                                paymentMethodModel.PaymentMethods?.Count > 0)
                            {
                                foreach (var paymentMethod in paymentNames)
                                {
                                    // Only the first method with that system name is handled for
                                    // each listed entry.
                                    var pm = paymentMethodModel.PaymentMethods.FirstOrDefault(c =>
                                        c.PaymentMethodSystemName == paymentMethod);
                                    if (pm != null)
                                    {
                                        if (!codAllowedForZoneCountry)
                                        {
                                            // Removing from the list the loop does not iterate is
                                            // fine here, because the loop runs over paymentNames.
                                            paymentMethodModel.PaymentMethods.Remove(pm);
                                            // After a removal, the first remaining method is
                                            // marked selected when none is, so the customer still
                                            // has a default.
                                            if (paymentMethodModel.PaymentMethods?.Count > 0 && !paymentMethodModel.PaymentMethods.Any(c => c.Selected))
                                                paymentMethodModel.PaymentMethods.FirstOrDefault().Selected = true;
                                        }
                                        else
                                        {
                                            // Change the COD payment method name to a more user-friendly one
                                            pm.Name = "BOX NOW PAY ON THE GO!";
                                            pm.Description = "Αγόρασε τώρα, πλήρωσε κατά την παραλαβή online.";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Same handling for the multi-step checkout page; the controller names differ, so at
            // most one of the two blocks runs per request.
            if (context.ActionDescriptor is ControllerActionDescriptor controllerAction2 &&
                controllerAction2.ControllerName == "Checkout" &&
                controllerAction2.ActionName == "PaymentMethod")
            {
                var customer = _workContext.GetCurrentCustomerAsync().Result;
                // Determine allowed shipping zone countries containing the selected method with COD enabled
                bool codAllowedForZoneCountry = false;
                if (_shippingZoneService.IsCodPaymentEnabledForShippingAddressAsync(customer.ShippingAddressId).Result)
                {
                    codAllowedForZoneCountry = true;
                }
                var selectedShippingOption = _genericAttributeService.GetAttributeAsync<ShippingOption>(
                        customer,
                        NopCustomerDefaults.SelectedShippingOptionAttribute,
                        _storeContext.GetCurrentStoreAsync().Result.Id)
                    .Result;

                if (selectedShippingOption != null)
                {
                    if (selectedShippingOption.Name == "BoxNow" && !string.IsNullOrEmpty(_boxNowSettings.HidePayments))
                    {
                        var paymentNames = _boxNowSettings.HidePayments.Split(',');
                        // Results of other types, such as redirects, are passed through unchanged.
                        if (context.Result is ViewResult viewResult)
                        {
                            if (viewResult.Model is CheckoutPaymentMethodModel paymentMethodModel &&
                                paymentMethodModel.PaymentMethods?.Count > 0)
                            {
                                foreach (var paymentMethod in paymentNames)
                                {
                                    var pm = paymentMethodModel.PaymentMethods.FirstOrDefault(c =>
                                        c.PaymentMethodSystemName == paymentMethod);
                                    if (pm != null)
                                    {
                                        if (!codAllowedForZoneCountry)
                                        {
                                            paymentMethodModel.PaymentMethods.Remove(pm);
                                            // As in the one-page branch, a selected method is
                                            // restored after a removal.
                                            if (paymentMethodModel.PaymentMethods?.Count > 0 && !paymentMethodModel.PaymentMethods.Any(c => c.Selected))
                                                paymentMethodModel.PaymentMethods.FirstOrDefault().Selected = true;
                                        }
                                        else
                                        {
                                            // Change the COD payment method name to a more user-friendly one
                                            pm.Name = "BOX NOW PAY ON THE GO!";
                                            pm.Description = "Αγόρασε τώρα, πλήρωσε κατά την παραλαβή online.";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Called on every path so the base filter behaviour still runs.
            base.OnResultExecuting(context);
        }
        
    }
}
