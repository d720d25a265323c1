/*
 * Sets up MVC at startup: anti-forgery tokens are tied to the NameIdentifier claim, and URLs map
 * to controller/action/id, defaulting to Home/Index.
 */
using System.Security.Claims;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;

namespace EvveDor.Pico.WebPortal
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // An authenticated claims identity lacking this claim makes anti-forgery token
            // generation throw.
            AntiForgeryConfig.UniqueClaimTypeIdentifier = ClaimTypes.NameIdentifier;
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
