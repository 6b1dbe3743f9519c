/*
 * Checks the bearer token on an incoming Web API request and, when it passes, returns the token's
 * email claim, which the controllers treat as proof of an authorized caller. The issuer URL is
 * built from app settings. Its OpenID Connect metadata is then downloaded to get the signing keys
 * and the expected issuer. The token is validated against those keys, the configured audience and
 * the issuer. The token's tid claim must also equal the App-ID request header. Any failure inside
 * the try block, thrown or not, comes back as null, which callers turn into a 401.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Web.Http.Controllers;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Protocols;

namespace CloudJourneyApi.Code
{
    public class Fn
    {
        public static string ValidateToken(HttpControllerContext controllerContext)
        {
            // Stays empty when no App-ID header is sent; it is compared with the token's tid claim
            // further down.
            string appIdTenant = "";
            if (controllerContext.Request.Headers.Authorization == null)
            {
                return null;
            }
            // Strips the scheme so only the compact JWT remains, e.g. "Bearer abc.def.ghi" becomes
            // "abc.def.ghi"; Replace is case-sensitive and removes the text wherever it occurs.
            string jwt = controllerContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
            // Header names match case-insensitively, so "app-id" also counts; when the header is
            // absent FirstOrDefault yields a default pair whose Value is null, which the next
            // check relies on.
            var appId = controllerContext.Request.Headers.FirstOrDefault(x => string.Equals(x.Key, "App-ID", StringComparison.OrdinalIgnoreCase));

            if (appId.Value != null)
            {
                appIdTenant = appId.Value.FirstOrDefault();
            }

            string issuer = string.Format("https://{0}/{1}/", System.Configuration.ConfigurationManager.AppSettings["SignInHost"], System.Configuration.ConfigurationManager.AppSettings["SignInTenant"]);

            // Configure the preparation of the sign-in keys (the public key used to verify the token)
            try
            {
                // Get tenant information that's used to validate incoming jwt tokens
                var stsDiscoveryEndpoint = string.Format("{0}.well-known/openid-configuration", issuer);
                // A new configuration manager is built on each call, so the metadata and key set
                // are fetched per request; .Result blocks until the download finishes, and any
                // failure lands in the catch below.
                var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(stsDiscoveryEndpoint, new OpenIdConnectConfigurationRetriever());
                OpenIdConnectConfiguration config = configManager.GetConfigurationAsync(CancellationToken.None).Result;

                // The expected issuer is taken from the downloaded metadata, not from the issuer
                // string built above, which only locates the metadata.
                TokenValidationParameters validationParameters =
                new TokenValidationParameters
                {
                    // Sets the expected issuer for the jwt, as the tenant's metadata names it
                    ValidIssuer = config.Issuer,
                    // Pulls the public key from the OpenID Connect metadata document stored
                    // at the stsDiscoveryEndpoint
                    IssuerSigningKeys = config.JsonWebKeySet.Keys,
                    ValidAudience = System.Configuration.ConfigurationManager.AppSettings["SignInAudience"],
                    ValidateAudience=true,
                    ValidateIssuer=true
                };

                var tokenHandler = new JwtSecurityTokenHandler();
                SecurityToken validatedToken;
                // Throws when the signature, issuer, audience or lifetime check fails; the catch
                // turns that into a null result.
                tokenHandler.ValidateToken(jwt, validationParameters, out validatedToken);
                var jToken = validatedToken as JwtSecurityToken;

                if (jToken != null && jToken.Claims != null)
                {
                    //Prueba de la informacóen almacenada en el token
                    var userEmail = jToken.Claims.FirstOrDefault(x => x.Type == "email");
                    var exp = jToken.Claims.FirstOrDefault(x => x.Type == "exp");
                    var iPadr = jToken.Claims.FirstOrDefault(x => x.Type == "ipaddr");
                    var tenantId = jToken.Claims.FirstOrDefault(x => x.Type == "tid");

                    // Beyond requiring email and tid claims, the tid must equal the App-ID header
                    // exactly (ordinal comparison), and ValidTo is rechecked against the current
                    // UTC time.
                    if (userEmail == null || tenantId == null || tenantId.Value != appIdTenant || jToken.ValidTo < DateTime.UtcNow)
                    {
                        return null;
                    }
                    else
                    {
                        return userEmail.Value;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
