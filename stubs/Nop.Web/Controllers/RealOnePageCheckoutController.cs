// Stand-in for the one-page checkout (another plug-in of the shop platform): its payment step
// answers the payment methods as JSON, which the plug-in's payment filter rewrites.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Common;

namespace Nop.Web.Controllers
{
    public class RealOnePageCheckoutController : Controller
    {
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IGenericAttributeService _genericAttributeService;

        public RealOnePageCheckoutController(IWorkContext workContext, IStoreContext storeContext, IGenericAttributeService genericAttributeService)
        {
            _workContext = workContext;
            _storeContext = storeContext;
            _genericAttributeService = genericAttributeService;
        }

        [HttpGet]
        public async Task<IActionResult> GetPaymentMethods()
        {
            return Json(await CheckoutController.PaymentMethodModelAsync(_workContext, _storeContext, _genericAttributeService));
        }
    }
}
