// Stand-in for the product's sign-in service (Auth0-style /auth/oauth/token and revoke), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace ServiceStubs
{
    /// <summary>
    /// Sign-in stand-in: issues unsigned JWTs for the seeded clients and users. A user's sign-in with the
    /// offline_access scope also gets a refresh token, which renews the same claims until /auth/oauth/revoke drops it.
    /// </summary>
    public partial class Program
    {
        static partial void MapAuth(WebApplication app, StubState state)
        {
            var refreshTokens = new ConcurrentDictionary<string, JObject>();
            app.MapPost("/auth/oauth/revoke", (HttpRequest request) =>
                refreshTokens.TryRemove(request.Form["token"].ToString(), out _) ? Results.Ok() : Results.BadRequest());
            app.MapPost("/auth/oauth/token", async (HttpRequest request) =>
            {
                var form = request.HasFormContentType
                    ? new JObject(request.Form.Select(f => new JProperty(f.Key, f.Value.ToString())))
                    : (JObject)await StubState.ReadJson(request) ?? new JObject();
                var grant = (string)form["grant_type"];
                JObject claims;
                int lifetime;
                if (grant == "client_credentials")
                {
                    var client = state.Seed["clients"].Children<JObject>().FirstOrDefault(c =>
                        (string)c["clientId"] == (string)form["client_id"] && (string)c["clientSecret"] == (string)form["client_secret"]);
                    if (client == null)
                    {
                        return StubState.Json(new JObject { ["error"] = "access_denied", ["error_description"] = "Unauthorized" }, 401);
                    }
                    claims = new JObject
                    {
                        ["sub"] = client["clientId"] + "@clients",
                        ["azp"] = client["clientId"],
                        ["scope"] = string.Join(" ", client["scopes"]?.Values<string>() ?? Enumerable.Empty<string>()),
                        [WelriNor.TenantId] = client["tenantId"]
                    };
                    lifetime = client.Value<int?>("tokenLifetimeSeconds") ?? 3600;
                }
                else if (grant == "password")
                {
                    var user = state.Seed["users"].Children<JObject>().FirstOrDefault(u =>
                        string.Equals((string)u["email"], (string)form["username"], StringComparison.OrdinalIgnoreCase) &&
                        (string)u["password"] == (string)form["password"]);
                    if (user == null)
                    {
                        return StubState.Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "Wrong email or password." }, 403);
                    }
                    claims = new JObject
                    {
                        ["sub"] = user["userId"],
                        ["azp"] = form["client_id"],
                        ["email"] = user["email"],
                        ["name"] = user["name"],
                        [WelriNor.TenantId] = user["tenantId"],
                        [ClaimTypes.Role] = user["roles"]
                    };
                    lifetime = 3600;
                }
                else if (grant == "refresh_token")
                {
                    if (!refreshTokens.TryGetValue((string)form["refresh_token"] ?? "", out claims))
                    {
                        return StubState.Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "Unknown or invalid refresh token." }, 403);
                    }
                    lifetime = 3600;
                }
                else
                {
                    return StubState.Json(new JObject { ["error"] = "unsupported_grant_type" }, 403);
                }
                if (form["audience"] != null)
                {
                    claims["aud"] = form["audience"];
                }
                var answer = new JObject
                {
                    ["access_token"] = state.IssueToken(claims, TimeSpan.FromSeconds(lifetime)),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = lifetime
                };
                if (grant != "client_credentials")
                {
                    answer["id_token"] = state.IssueToken(new JObject { ["sub"] = claims["sub"], ["aud"] = form["client_id"], ["name"] = claims["name"], ["email"] = claims["email"] },
                        TimeSpan.FromSeconds(lifetime));
                }
                if (grant == "password" && ((string)form["scope"] ?? "").Split(' ').Contains("offline_access"))
                {
                    var refreshToken = Guid.NewGuid().ToString("N");
                    refreshTokens[refreshToken] = claims;
                    answer["refresh_token"] = refreshToken;
                }
                return StubState.Json(answer);
            });
        }
    }
}
