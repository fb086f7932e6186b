// Stand-in for the product's Access service (users, roles, API keys, clients and the sign-in settings it manages),
// on in-memory stores seeded from seed.json's "access" key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace ServiceStubs
{
    /// <summary>
    /// Access service: one in-memory store per resource group, keyed by the field its links use, seeded from
    /// seed.json's "access" key. Users and clients are paged (at most "maxPerPage" a page), my-scopes comes from the
    /// caller's roles (an API key's roles for a client token) and the roles' scope maps, reports from the users'
    /// last token refresh.
    /// </summary>
    public partial class Program
    {
        static partial void MapAccess(WebApplication app, StubState state)
        {
            var keys = new Dictionary<string, string>
            {
                ["actions"] = "id", ["apikeys"] = "clientId", ["clientgrants"] = "id", ["clients"] = "clientId",
                ["connections/oauth2"] = "id", ["devicecredentials"] = "id", ["hooks"] = "id", ["invitations"] = "id",
                ["mapping"] = "name", ["resourceservers"] = "id", ["roles"] = "name", ["rules"] = "id", ["users"] = "id"
            };
            // List filters: query parameter -> record field.
            var filters = new Dictionary<string, (string Parameter, string Field)[]>
            {
                ["clientgrants"] = new[] { ("clientId", "clientId"), ("audience", "audience") },
                ["clients"] = new[] { ("applicationType", "appType") },
                ["devicecredentials"] = new[] { ("userId", "userId"), ("type", "type") },
                ["users"] = new[] { ("connection", "connectionName") }
            };
            var seed = new Lazy<JObject>(() => (JObject)state.Seed["access"]);
            var stores = new Lazy<Dictionary<string, ConcurrentDictionary<string, JObject>>>(() => keys.ToDictionary(k => k.Key, k =>
                new ConcurrentDictionary<string, JObject>((seed.Value[k.Key.Split('/')[0]] ?? new JArray()).Children<JObject>()
                    .Select(r => new KeyValuePair<string, JObject>((string)r[k.Value], (JObject)r.DeepClone())), StringComparer.OrdinalIgnoreCase)));
            var tenantIds = new Lazy<JArray>(() => (JArray)seed.Value["mappingTenantIds"].DeepClone());
            string Href(string path) => $"{state.BaseUrl}/access/api/v1/{path}";

            JObject Resource(string group, JObject record)
            {
                var result = (JObject)record.DeepClone();
                var href = Href(group + "/" + Uri.EscapeDataString((string)record[keys[group]]));
                result["href"] = href;
                result["links"] = group == "devicecredentials"
                    ? new JArray(StubState.Link("Delete", href, "DELETE"))
                    : new JArray(StubState.Link("Update", href, "PATCH"), StubState.Link("Delete", href, "DELETE"));
                return result;
            }

            static IEnumerable<string> Values(JToken token) =>
                token == null || token.Type == JTokenType.Null ? Enumerable.Empty<string>() : token is JArray array ? array.Values<string>() : new[] { (string)token };

            // The request body in the resource's names: user parameters carry their fields in app_metadata, and the
            // snake_case parameters of clients, grants and resource servers come back camelCase.
            static JObject Shape(string group, JObject body)
            {
                var record = new JObject();
                foreach (var property in body.Properties())
                {
                    var name = property.Name;
                    if (group == "users" && name == "app_metadata")
                    {
                        foreach (var field in ((JObject)property.Value).Properties().Where(p => p.Name is "tenantId" or "groups" or "roles" or "alias"))
                        {
                            record[field.Name] = field.Value;
                        }
                        continue;
                    }
                    if (group == "users" && name is "password" or "email_verified")
                    {
                        continue;
                    }
                    name = group switch
                    {
                        "users" when name == "connection" => "connectionName",
                        "connections/oauth2" when name == "displayName" => "display_name",
                        "clients" or "clientgrants" or "resourceservers" when name != "refresh_token" =>
                            Regex.Replace(name, "_([a-z])", m => m.Groups[1].Value.ToUpperInvariant()),
                        _ => name
                    };
                    record[name] = property.Value;
                }
                return record;
            }

            // "field:value or field:value"; a bare word matches any text field holding it. A field without a value is
            // a malformed query (null).
            static Func<JObject, bool> Search(string query, string userIdField)
            {
                var terms = Regex.Split(query.Trim(), @"\s+or\s+", RegexOptions.IgnoreCase).Select(t => t.Split(':', 2)).ToList();
                if (terms.Any(t => t.Length == 2 && t[1].Trim().Trim('"').Length == 0))
                {
                    return null;
                }
                return record => terms.Any(t => t.Length == 1
                    ? record.Properties().Any(p => p.Value.Type == JTokenType.String && ((string)p.Value).Contains(t[0], StringComparison.OrdinalIgnoreCase))
                    : Values(record[t[0] == "user_id" ? userIdField : t[0]]).Contains(t[1].Trim().Trim('"'), StringComparer.OrdinalIgnoreCase));
            }

            static int Number(string text, int fallback) => int.TryParse(text, out var value) ? value : fallback;

            var api = app.MapGroup("/access/api/v1").AddEndpointFilter(state.RequireCaller);

            foreach (var group in keys.Keys)
            {
                var key = keys[group];
                api.MapGet("/" + group, (HttpContext context) =>
                {
                    var query = context.Request.Query;
                    var store = stores.Value[group];
                    if (group == "users" && !string.IsNullOrEmpty(query["userId"]))
                    {
                        return store.TryGetValue(query["userId"], out var user) ? StubState.Json(Resource(group, user)) : Results.NotFound();
                    }
                    IEnumerable<JObject> records = store.Values;
                    foreach (var (parameter, field) in filters.GetValueOrDefault(group) ?? Array.Empty<(string, string)>())
                    {
                        var wanted = (string)query[parameter];
                        if (!string.IsNullOrEmpty(wanted))
                        {
                            records = records.Where(r => string.Equals((string)r[field], wanted, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    if (group == "users" && !string.IsNullOrWhiteSpace(query["q"]))
                    {
                        var match = Search(query["q"], "id");
                        if (match == null)
                        {
                            return StubState.Json(new JObject { ["message"] = "Malformed query: " + query["q"] }, StatusCodes.Status400BadRequest);
                        }
                        records = records.Where(match);
                    }
                    var values = records.OrderBy(r => (string)r[key], StringComparer.Ordinal).Select(r => Resource(group, r)).ToList();
                    var body = new JObject { ["href"] = Href(group), ["links"] = new JArray() };
                    if (group is "users" or "clients")
                    {
                        var limit = Math.Min(Number(query["per_page"], 50), seed.Value.Value<int>("maxPerPage"));
                        var start = Number(query["page"], 0) * limit;
                        var page = values.Skip(start).Take(limit).ToList();
                        body["start"] = start;
                        body["limit"] = limit;
                        body["length"] = page.Count;
                        body["total"] = values.Count;
                        values = page;
                    }
                    body["values"] = new JArray(values);
                    return StubState.Json(body);
                });
                api.MapGet("/" + group + "/{id}", (string id) =>
                    stores.Value[group].TryGetValue(id, out var record) ? StubState.Json(Resource(group, record)) : Results.NotFound());
                api.MapPost("/" + group, async (HttpContext context) =>
                {
                    var record = Shape(group, (JObject)await StubState.ReadJson(context.Request) ?? new JObject());
                    if (group == "invitations")
                    {
                        record[key] = $"{record["email"]}|{record["tenantId"]}";
                    }
                    if (record[key] == null)
                    {
                        if (group is "roles" or "mapping")
                        {
                            return StubState.Json(new JObject { ["message"] = "A name is required." }, StatusCodes.Status400BadRequest);
                        }
                        record[key] = (group == "users" ? "auth0|" : "") + Guid.NewGuid().ToString("N");
                    }
                    if (group is "apikeys" or "clients")
                    {
                        record["clientSecret"] = Guid.NewGuid().ToString("N");
                    }
                    if (group is "apikeys" or "users")
                    {
                        record["tenantId"] ??= state.TenantOf(context);
                    }
                    if (group == "users")
                    {
                        record["username"] ??= record["email"];
                        record["name"] ??= record["email"];
                    }
                    return stores.Value[group].TryAdd((string)record[key], record)
                        ? StubState.Json(Resource(group, record), StatusCodes.Status201Created)
                        : Results.Conflict();
                });
                api.MapMethods("/" + group + "/{id}", new[] { "PATCH" }, async (HttpContext context, string id) =>
                {
                    var changes = Shape(group, (JObject)await StubState.ReadJson(context.Request) ?? new JObject());
                    if (!stores.Value[group].TryGetValue(id, out var record))
                    {
                        return Results.NotFound();
                    }
                    lock (record)
                    {
                        foreach (var change in changes.Properties().Where(p => p.Name != key))
                        {
                            record[change.Name] = change.Value;
                        }
                        return StubState.Json(Resource(group, record));
                    }
                });
                api.MapDelete("/" + group + "/{id}", (string id) =>
                    stores.Value[group].TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());
            }

            // A role's scopes for the caller's tenant, and the "*" ones when it has none for the tenant or inherits
            // them; the _Everyone role adds both to every caller.
            api.MapGet("/roles/myscopes", (HttpContext context) =>
            {
                var caller = state.Caller(context);
                var tenant = (string)caller[WelriNor.TenantId] ?? "";
                var subject = (string)caller["sub"] ?? "";
                var roleNames = subject.EndsWith("@clients") && stores.Value["apikeys"].TryGetValue(subject.Substring(0, subject.Length - "@clients".Length), out var apiKey)
                    ? Values(apiKey["roles"]).ToList()
                    : Values(caller[ClaimTypes.Role]).ToList();
                var scopes = new SortedSet<string>(StringComparer.Ordinal);
                foreach (var role in stores.Value["roles"].Values)
                {
                    var name = (string)role["name"];
                    var everyone = name == "_Everyone";
                    if (!everyone && !roleNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var map = role["scopeMap"] as JObject ?? new JObject();
                    scopes.UnionWith(Values(map[tenant]));
                    if (map[tenant] == null || everyone || Values(role["scopeMapInheritance"]).Contains(tenant, StringComparer.OrdinalIgnoreCase))
                    {
                        scopes.UnionWith(Values(map["*"]));
                    }
                }
                return StubState.Json(new JObject { ["scopes"] = new JArray(scopes) });
            });

            api.MapGet("/mapping/TenantIds", () => StubState.Json(new JObject { ["tenantIds"] = tenantIds.Value }));
            api.MapPost("/mapping/TenantIds", async (HttpRequest request) =>
            {
                var wanted = new JArray(Values((await StubState.ReadJson(request))?["tenantIds"]).Distinct(StringComparer.OrdinalIgnoreCase));
                lock (tenantIds)
                {
                    tenantIds.Value.ReplaceAll(wanted.Children());
                    return StubState.Json(new JObject { ["tenantIds"] = tenantIds.Value });
                }
            });

            api.MapGet("/auth0logs", (HttpContext context) =>
            {
                var query = context.Request.Query;
                IEnumerable<JObject> entries = seed.Value["logs"].Children<JObject>();
                if (!string.IsNullOrWhiteSpace(query["query"]))
                {
                    var match = Search(query["query"], "user_id");
                    if (match == null)
                    {
                        return StubState.Json(new JObject { ["message"] = "Malformed query: " + query["query"] }, StatusCodes.Status400BadRequest);
                    }
                    entries = entries.Where(match);
                }
                var perPage = Number(query["perPage"], 50);
                return StubState.Json(new JObject
                {
                    ["values"] = new JArray(entries.Skip(Number(query["page"], 0) * perPage).Take(perPage)),
                    ["href"] = Href("auth0logs"),
                    ["links"] = new JArray()
                });
            });

            // Reports over the users whose last token refresh falls between startDate and endDate (now when
            // absent): one summary per month, or the users holding a role; continued from an offset.
            api.MapGet("/reporting/{report}", (HttpContext context, string report) =>
            {
                var query = context.Request.Query;
                if (!DateTimeOffset.TryParse((string)query["startDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
                {
                    return StubState.Json(new JObject { ["message"] = "startDate is required." }, StatusCodes.Status400BadRequest);
                }
                var end = DateTimeOffset.TryParse((string)query["endDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var given) ? given : DateTimeOffset.UtcNow;
                var active = stores.Value["users"].Values
                    .Select(u => (User: u, Refreshed: (DateTimeOffset?)u["lastTokenRefresh"]))
                    .Where(u => u.Refreshed >= start && u.Refreshed < end)
                    .OrderBy(u => u.Refreshed).ToList();
                List<JObject> items;
                if (report.Equals("usermonthlysummary", StringComparison.OrdinalIgnoreCase))
                {
                    items = new List<JObject>();
                    for (var month = new DateTimeOffset(start.Year, start.Month, 1, 0, 0, 0, TimeSpan.Zero); month < end; month = month.AddMonths(1))
                    {
                        var users = active.Where(u => u.Refreshed >= month && u.Refreshed < month.AddMonths(1)).Select(u => u.User).ToList();
                        items.Add(new JObject
                        {
                            ["id"] = new Guid(month.Year, (short)month.Month, 0, new byte[8]),
                            ["reportDate"] = month,
                            ["totalUsers"] = users.Count,
                            ["userRoles"] = new JArray(users.SelectMany(u => Values(u["roles"])).GroupBy(r => r)
                                .Select(r => new JObject { ["role"] = r.Key, ["count"] = r.Count() })),
                            ["timeCreated"] = DateTimeOffset.UtcNow
                        });
                    }
                }
                else if (report.Equals("usermonthlydetail", StringComparison.OrdinalIgnoreCase))
                {
                    var role = (string)query["role"];
                    items = active.Where(u => string.IsNullOrEmpty(role) || Values(u.User["roles"]).Contains(role, StringComparer.OrdinalIgnoreCase))
                        .Select(u => Resource("users", u.User)).ToList();
                }
                else
                {
                    return Results.NotFound();
                }
                var offset = Number(query["continuationToken"], 0);
                var size = Math.Max(1, Number(query["pageSize"], 100));
                return StubState.Json(new JObject
                {
                    ["values"] = new JArray(items.Skip(offset).Take(size)),
                    ["continuationToken"] = offset + size < items.Count ? (offset + size).ToString(CultureInfo.InvariantCulture) : null,
                    ["href"] = Href("reporting/" + report),
                    ["links"] = new JArray()
                });
            });
        }
    }
}
