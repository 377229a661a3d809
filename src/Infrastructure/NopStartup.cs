/*
 * Registers the plugin's services at startup, adds PaymentFilters to every MVC controller, and
 * adds a Razor expander so plugin view paths are searched before the default ones.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Plugin.Shipping.BoxNow.Filters;
using Nop.Plugin.Shipping.BoxNow.Services;

namespace Nop.Plugin.Shipping.BoxNow.Infrastructure
{
    public class NopStartup : INopStartup
    {
        public virtual void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //add custom services
            services.AddScoped<BoxNowService>();
            services.AddScoped<IShippingZoneService, ShippingZoneService>();
            services.AddScoped<PaymentFilters>();
            services.AddControllersWithViews(options =>
            {
                // Adding by type makes MVC build the filter with its constructor dependencies
                // taken from request services, so those services must be registered above.
                options.Filters.Add<PaymentFilters>();

            });
            services.Configure<RazorViewEngineOptions>(options =>
            {
                // Without this expander, views under the plugin folder would not be found by
                // controller and view name.
                options.ViewLocationExpanders.Add(new ViewLocationExpander());
            });
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Startup classes run in ascending Order, so this one runs after those with lower values.
        /// </summary>
        public int Order => 3000;
    }
}
