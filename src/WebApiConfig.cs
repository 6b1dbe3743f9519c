/*
 * Configures Web API with attribute routes, CORS support and one convention route under api/cloud.
 */
using System.Web;
using System.Web.Http;

namespace CloudJourneyApi
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.EnableCors();

            // Example: api/cloud/Charges/5 selects ChargesController with id 5; the id may be
            // omitted.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/cloud/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
