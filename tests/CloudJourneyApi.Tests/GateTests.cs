using System.Net;
using static CloudJourneyApi.Tests.Api;

namespace CloudJourneyApi.Tests;

public class GateTests
{
    [Fact]
    public void CorsPreflightAndRefusalCarryAllowOrigin()
    {
        var preflight = new HttpRequestMessage(HttpMethod.Options, Service + "charges");
        preflight.Headers.Add("Origin", "http://client.test");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        var response = new HttpClient().Send(preflight);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The policy allows any origin, so "*" comes back, and Allow-Methods echoes the requested
        // method.
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());

        var get = new HttpRequestMessage(HttpMethod.Get, Service + "charges");
        get.Headers.Add("Origin", "http://client.test");
        response = new HttpClient().Send(get);
        // The request carries no token and is refused, yet the 401 still carries Allow-Origin.
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
    }

    [Fact]
    public void OnlyATokenOfTheServiceTenantAndAudiencePassesTheGate()
    {
        Assert.NotEqual(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "criteria", token: Token()).StatusCode);
        // A token from another tenant fails, even with appId set to that tenant as well.
        Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "criteria", token: Token("another-tenant")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "criteria", token: Token("another-tenant"), appId: "another-tenant").StatusCode);
        // A token for another audience fails too.
        Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "criteria", token: Token(audience: "api://another-app")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "criteria").StatusCode);
    }
}
