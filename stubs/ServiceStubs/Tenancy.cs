// Stand-in for the product's tenancy service (/tenancy/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Tenancy service: tenants kept in memory, each with a quoted ETag that changes on every update.
    /// </summary>
    public partial class Program
    {
        static partial void MapTenancy(WebApplication app, StubState state)
        {
            var tenants = new Lazy<ConcurrentDictionary<string, JObject>>(() => new ConcurrentDictionary<string, JObject>(
                state.Seed["tenants"].Children<JObject>().Select(t => new System.Collections.Generic.KeyValuePair<string, JObject>((string)t["tenantId"], WithEtag((JObject)t.DeepClone()))),
                StringComparer.OrdinalIgnoreCase));

            JObject Resource(JObject tenant)
            {
                var result = (JObject)tenant.DeepClone();
                // The clients read a tenant's regions as a list (the tenant switcher's search, the deep links); no seeded tenant has any.
                result["regions"] ??= new JArray();
                var href = $"{state.BaseUrl}/tenancy/api/v1/tenants/{tenant["tenantId"]}";
                result["href"] = href;
                result["links"] = new JArray(
                    StubState.Link("Update", href, "PUT"),
                    StubState.Link("UpdateESRI", href + "/services", "PUT"),
                    StubState.Link("Delete", href, "DELETE"));
                return result;
            }

            IResult Update(HttpRequest request, string id, JObject changes)
            {
                if (!tenants.Value.TryGetValue(id, out var tenant))
                {
                    return Results.NotFound();
                }
                lock (tenant)
                {
                    var ifMatch = request.Headers.IfMatch.ToString();
                    if (ifMatch.Length > 0 && ifMatch != (string)tenant["etag"])
                    {
                        return Results.StatusCode(StatusCodes.Status412PreconditionFailed);
                    }
                    foreach (var property in changes.Properties())
                    {
                        tenant[property.Name] = property.Value;
                    }
                    WithEtag(tenant);
                    return StubState.Json(Resource(tenant));
                }
            }

            // The SDK's PelsaVik helper asks for the public record at the server's root.
            foreach (var prefix in new[] { "/tenancy/api/v1/tenants", "/api/v1/tenants" })
            {
                app.MapGet(prefix + "/{id}/public", (string id) => tenants.Value.TryGetValue(id, out var tenant)
                    ? StubState.Json(new JObject
                    {
                        ["tenantId"] = tenant["tenantId"],
                        ["tenantAlias"] = tenant["tenantAlias"],
                        ["isProductionTenant"] = tenant["isProductionTenant"],
                        ["auth0Domain"] = tenant["auth0Domain"],
                        ["auth0Apps"] = new JArray(tenant["auth0Apps"]?.Select(a => new JObject { ["name"] = a["name"], ["clientId"] = a["clientId"] }) ?? Enumerable.Empty<JObject>()),
                        ["services"] = tenant["services"],
                        ["regions"] = tenant["regions"] ?? new JArray()
                    })
                    : Results.NotFound());
            }

            var api = app.MapGroup("/tenancy/api/v1/tenants").AddEndpointFilter(state.RequireCaller);
            api.MapGet("", () => StubState.Json(new JObject
            {
                ["values"] = new JArray(tenants.Value.Values.Select(Resource)),
                ["href"] = state.BaseUrl + "/tenancy/api/v1/tenants",
                ["links"] = new JArray()
            }));
            api.MapGet("/{id}", (string id) => tenants.Value.TryGetValue(id, out var tenant) ? StubState.Json(Resource(tenant)) : Results.NotFound());
            api.MapPost("", async (HttpRequest request) =>
            {
                var tenant = (JObject)await StubState.ReadJson(request);
                tenant["dateCreated"] = DateTimeOffset.UtcNow;
                tenant["isTenantActive"] = true;
                return tenants.Value.TryAdd((string)tenant["tenantId"], WithEtag(tenant))
                    ? StubState.Json(Resource(tenant), StatusCodes.Status201Created)
                    : Results.Conflict();
            });
            api.MapPut("/{id}", async (HttpRequest request, string id) => Update(request, id, (JObject)await StubState.ReadJson(request)));
            api.MapPut("/{id}/services", async (HttpRequest request, string id) =>
                Update(request, id, new JObject { ["services"] = (await StubState.ReadJson(request))["services"] }));
            api.MapDelete("/{id}", (string id) => tenants.Value.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());
        }

        private static JObject WithEtag(JObject resource)
        {
            resource["etag"] = $"\"{Guid.NewGuid():N}\"";
            return resource;
        }
    }
}
