/*
 * Puts one plugin view path ahead of Razor's default search locations: an Admin-area path for
 * admin requests and a public path otherwise. PopulateValues adds no values, so the expanded list
 * depends only on area, controller and view name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;

namespace Nop.Plugin.Shipping.BoxNow.Infrastructure
{
    public class ViewLocationExpander : IViewLocationExpander
    {
        public void PopulateValues(ViewLocationExpanderContext context)
        {
            //Not really necessary
        }

        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            if (context.AreaName == "Admin")
            {
                // Admin views are looked up under the "Nop.Plugin.Shipping.BoxNow" folder.
                viewLocations = new[] { $"/Plugins/Nop.Plugin.Shipping.BoxNow/Areas/Admin/Views/{context.ControllerName}/{context.ViewName}.cshtml" }.Concat(viewLocations);
            }
            else
            {
                // Public views use the "Shipping.BoxNow" folder. For controller BoxNow and view
                // Index, "/Plugins/Shipping.BoxNow/Views/BoxNow/Index.cshtml" is tried first, then
                // the default locations.
                viewLocations = new[] { $"/Plugins/Shipping.BoxNow/Views/{context.ControllerName}/{context.ViewName}.cshtml" }.Concat(viewLocations);

            }


            return viewLocations;
        }
    }
}
