/*
 * Registers attribute routes first, then two convention routes. api/{controller}/{id} picks the
 * method by HTTP verb, while actionApi/{controller}/{action}/{id} also names the action; id is
 * optional in both.
 */
using System.Web;
using System.Web.Http;

namespace OKPlatform
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API 路由
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "ActionApi",
                routeTemplate: "actionApi/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

        }
    }
}
