// Stand-in for Microsoft.AspNet.WebApi.Cors (not served here): the attribute and config.EnableCors() that the
// service calls. A message handler answers preflights for controllers that carry the attribute and adds
// Access-Control-Allow-Origin to the other responses of requests that carry Origin.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>
    /// Only the controller's attribute is read here; the library also honors one on an action,
    /// ahead of the controller's.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; private set; }
        public string Headers { get; private set; }
        public string Methods { get; private set; }

        public string AllowedOrigin(string origin)
        {
            if (Origins == "*")
                return "*";
            return Origins.Split(',').Select(o => o.Trim()).Contains(origin, StringComparer.OrdinalIgnoreCase) ? origin : null;
        }
    }

    public class CorsMessageHandler : DelegatingHandler
    {
        private readonly HttpConfiguration config;

        public CorsMessageHandler(HttpConfiguration config)
        {
            this.config = config;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.Contains("Origin"))
                return await base.SendAsync(request, cancellationToken);

            string origin = request.Headers.GetValues("Origin").First();
            EnableCorsAttribute policy = FindPolicy(request);
            string allowed = policy == null ? null : policy.AllowedOrigin(origin);

            HttpResponseMessage response;
            if (request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method") && allowed != null)
            {
                string method = request.Headers.GetValues("Access-Control-Request-Method").First();
                string headers = request.Headers.Contains("Access-Control-Request-Headers")
                    ? string.Join(",", request.Headers.GetValues("Access-Control-Request-Headers")) : null;
                response = request.CreateResponse(HttpStatusCode.OK);
                response.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? method : policy.Methods);
                if (headers != null)
                    response.Headers.Add("Access-Control-Allow-Headers", policy.Headers == "*" ? headers : policy.Headers);
            }
            else
            {
                // A refused preflight goes on down the pipeline here; the library answers it with
                // 400.
                response = await base.SendAsync(request, cancellationToken);
            }
            if (allowed != null)
                response.Headers.Add("Access-Control-Allow-Origin", allowed);
            return response;
        }

        private EnableCorsAttribute FindPolicy(HttpRequestMessage request)
        {
            try
            {
                var descriptor = config.Services.GetHttpControllerSelector().SelectController(request);
                return descriptor.GetCustomAttributes<EnableCorsAttribute>().FirstOrDefault();
            }
            catch (HttpResponseException)
            {
                return null;
            }
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(httpConfiguration));
        }
    }
}
