// Stand-in for the shop platform's web framework (Nop.Web.Framework.*) and for the two host
// models the plug-in reads (checkout payment methods, admin shipment). Sign-in is not rebuilt.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string OrderShipmentDetailsButtons => "admin_order_shipment_details_buttons";
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Plain marker: admin sign-in is not part of the stand-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Display name read from the locale texts on each use.
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Models.Checkout
{
    public class CheckoutPaymentMethodModel
    {
        public IList<PaymentMethodModel> PaymentMethods { get; set; } = new List<PaymentMethodModel>();

        public class PaymentMethodModel
        {
            public string PaymentMethodSystemName { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool Selected { get; set; }
        }
    }
}

namespace Nop.Web.Areas.Admin.Models.Orders
{
    public class ShipmentModel
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
    }
}
