/*
 * Validates the bearer token sent with a Web API request and returns the caller's email address
 * for controllers that derive from BaseController. ValidateToken reads the Authorization and
 * App-ID headers into instance fields and fetches the issuer and signing keys for the configured
 * sign-in tenant. It then checks the token against those and the configured audience. The email
 * comes back only when the token's tid claim matches the App-ID header; every other outcome,
 * including any exception, returns null.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Controllers;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

namespace CloudJourneyApi.Controllers
{
    /// <summary>
    /// Every derived controller accepts cross-origin requests from any origin, header and method;
    /// this only takes effect because WebApiConfig calls EnableCors.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class BaseController : ApiController
    {
        string userToken = "";
        string tenantId = "";

        public string ValidateToken(HttpControllerContext controllerContext)
        {
            // Strips the scheme so only the raw token remains; with no Authorization header this
            // is null, validation below throws, and the catch returns null.
            userToken = controllerContext.Request.Headers.Authorization?.ToString().Replace("Bearer ", "");
            var tenantIdHeader = controllerContext.Request.Headers.FirstOrDefault(x=> x.Key == "App-ID");
            if(tenantIdHeader.Value != null)
            {
                tenantId = tenantIdHeader.Value.FirstOrDefault();
            }
            string stsDiscoveryEndpoint = $"https://login.microsoftonline.com/{System.Configuration.ConfigurationManager.AppSettings["SignInTenant"]}/";
            try
            {
                // The discovery document and keys are fetched on every call, blocking on the async
                // result.
                ConfigurationManager<OpenIdConnectConfiguration> configManager = new ConfigurationManager<OpenIdConnectConfiguration>($"{stsDiscoveryEndpoint}.well-known/openid-configuration", new OpenIdConnectConfigurationRetriever());
                OpenIdConnectConfiguration config =  configManager.GetConfigurationAsync(CancellationToken.None).Result;
                TokenValidationParameters validationParameters = new TokenValidationParameters
                {
                    ValidIssuer = config.Issuer,
                    IssuerSigningKeys = config.JsonWebKeySet.Keys,
                    ValidAudience = System.Configuration.ConfigurationManager.AppSettings["SignInAudience"],
                    ValidateAudience = true,
                    ValidateIssuer = true,
                };
                JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                SecurityToken validatedToken;
                handler.ValidateToken(userToken, validationParameters, out validatedToken);
                var tokenInfo = validatedToken as JwtSecurityToken;

                if (tokenInfo != null && tokenInfo.Claims != null)
                {
                    var emailClaim = tokenInfo.Claims.FirstOrDefault(x=> x.Type == "email");
                    var expirationClaim = tokenInfo.Claims.FirstOrDefault(x=> x.Type == "exp");
                    var ipaddrClaim = tokenInfo.Claims.FirstOrDefault(x=> x.Type == "ipaddr");
                    var tidClaim = tokenInfo.Claims.FirstOrDefault(x=> x.Type == "tid");
                    // Example: a tid claim of abc, an App-ID header of abc and a future expiry
                    // return the email; a different App-ID or a missing email claim returns null.
                    if(emailClaim == null || tidClaim == null || tidClaim.Value != tenantId || tokenInfo.ValidTo < DateTime.UtcNow)
                    {
                        return null;
                    }
                    return emailClaim.Value;
                }
                return null;
            }
            catch 
            {
                return null;
            }

        }
    }
}
