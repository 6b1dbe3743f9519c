// Talks HTTP to the service that run.sh starts, as the browser client does, with tokens from the sign-in stand-in.
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace CloudJourneyApi.Tests;

public static class Api
{
    public const string Service = "http://127.0.0.1:8181/api/cloud/";
    public const string Tenant = "cloudjourney";
    public const string Audience = "api://cloudjourney";
    private static readonly HttpClient Client = new HttpClient();

    public static string Token(string tenant = Tenant, string audience = Audience) =>
        Client.GetStringAsync($"https://localhost:8443/{tenant}/token?audience={audience}&email=tests@cloudjourney.test").Result;

    public static HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = null, string appId = Tenant)
    {
        var request = new HttpRequestMessage(method, Service + path);
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Add("App-ID", appId);
        }
        if (body != null)
            request.Content = JsonContent.Create(body);
        return Client.Send(request);
    }

    // Calls an action with a valid token and returns its ResponseOperation.
    public static JsonNode Call(HttpMethod method, string path, object body = null)
    {
        var response = Send(method, path, body, Token());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
    }

    // Posts a new item and returns the Id that the service gave it.
    public static string Create(string controller, object entity) =>
        (string)Call(HttpMethod.Post, controller, entity)["Values"]["Id"];

    public static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N");

    public static JsonArray List(string controller) => Call(HttpMethod.Get, controller)["Values"].AsArray();

    public static JsonNode Find(string controller, string id) =>
        List(controller).FirstOrDefault(item => (string)item["Id"] == id);
}
