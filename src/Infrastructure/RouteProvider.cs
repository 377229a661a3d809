using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Shipping.BoxNow.Infrastructure
{
    /// <summary>
    /// Maps the locker selection endpoint and the admin licence endpoint to the BoxNow
    /// controller.
    /// </summary>
    public class RouteProvider : IRouteProvider
    {

        #region Methods

        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // Public route without an area, so the storefront script can post the chosen locker to
            // a fixed path.
            endpointRouteBuilder.MapControllerRoute("setboxnowlocker", "setboxnowlocker", new { controller = "BoxNow", action = "SetBoxnowLocker" });
            // The route name must stay unique across plugins, hence the full namespace prefix.
            endpointRouteBuilder.MapControllerRoute("Nop.Plugin.Shipping.BoxNow.GetLicence",
                        "Admin/BoxNow/GetLicence",
                        new { controller = "BoxNow", action = "GetLicence" });
        }

        /// <summary>
        /// Provider priority
        /// </summary>
        public int Priority
            => 3100;

        #endregion
    }
}
