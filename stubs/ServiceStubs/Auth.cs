// Stand-in for the product's sign-in service (Auth0-style OIDC discovery, authorize, oauth/token and revoke), part of
// the stub server.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace ServiceStubs
{
    /// <summary>
    /// Sign-in stand-in: issues unsigned JWTs for the seeded clients and users. A user's sign-in with the
    /// offline_access scope also gets a refresh token, which renews the same claims until /auth/oauth/revoke drops it.
    /// The interactive sign-in (OIDC code flow) has no page: authorize returns straight to the redirect URI with a
    /// code for the seeded user of the tenant its scope names ("tenantId:..."), which the authorization_code grant
    /// exchanges once, its PKCE verifier checked.
    /// </summary>
    public partial class Program
    {
        static partial void MapAuth(WebApplication app, StubState state)
        {
            var refreshTokens = new ConcurrentDictionary<string, JObject>();
            var codes = new ConcurrentDictionary<string, JObject>();
            app.MapGet("/auth/.well-known/openid-configuration", () => StubState.Json(new JObject
            {
                ["issuer"] = state.BaseUrl + "/auth/",
                ["authorization_endpoint"] = state.BaseUrl + "/auth/authorize",
                ["token_endpoint"] = state.BaseUrl + "/auth/oauth/token",
                ["userinfo_endpoint"] = state.BaseUrl + "/auth/userinfo",
                ["revocation_endpoint"] = state.BaseUrl + "/auth/oauth/revoke",
                ["jwks_uri"] = state.BaseUrl + "/auth/.well-known/jwks.json",
                ["response_types_supported"] = new JArray("code"),
                ["grant_types_supported"] = new JArray("authorization_code", "refresh_token", "password", "client_credentials"),
                ["code_challenge_methods_supported"] = new JArray("S256"),
                ["id_token_signing_alg_values_supported"] = new JArray("none")
            }));
            // The tokens are unsigned, so there is no key to publish.
            app.MapGet("/auth/.well-known/jwks.json", () => StubState.Json(new JObject { ["keys"] = new JArray() }));
            app.MapGet("/auth/authorize", (HttpRequest request) =>
            {
                var query = request.Query;
                var scope = query["scope"].ToString();
                var tenantId = scope.Split(' ').FirstOrDefault(s => s.StartsWith("tenantId:"))?.Substring("tenantId:".Length);
                var user = state.Seed["users"].Children<JObject>().FirstOrDefault(u => tenantId == null || (string)u["tenantId"] == tenantId);
                var code = Guid.NewGuid().ToString("N");
                if (user != null)
                {
                    codes[code] = new JObject
                    {
                        ["user"] = user,
                        ["client_id"] = query["client_id"].ToString(),
                        ["scope"] = scope,
                        ["audience"] = query["audience"].ToString(),
                        ["nonce"] = query["nonce"].ToString(),
                        ["code_challenge"] = query["code_challenge"].ToString()
                    };
                }
                // The redirect URI is used as given and is not checked against the client, whereas
                // Auth0 rejects a callback URL that is not listed for the client.
                var answer = user == null ? "error=access_denied&error_description=" + Uri.EscapeDataString("No user of tenant " + tenantId) : "code=" + code;
                return Results.Redirect(query["redirect_uri"] + (query["redirect_uri"].ToString().Contains('?') ? "&" : "?") + answer +
                                        "&state=" + Uri.EscapeDataString(query["state"].ToString()));
            });
            // An unknown or already revoked token gives 400 here, whereas OAuth token revocation
            // answers 200 for such a token as well.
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
                else if (grant == "password" || grant == "authorization_code")
                {
                    JObject issued = null;
                    // The code exchange checks only the client_id and the PKCE verifier, and skips
                    // PKCE when authorize got no code_challenge. A real OAuth server also requires
                    // the redirect_uri to match the one sent to authorize. The password grant does
                    // not look up the client at all.
                    var user = grant == "password"
                        ? state.Seed["users"].Children<JObject>().FirstOrDefault(u =>
                            string.Equals((string)u["email"], (string)form["username"], StringComparison.OrdinalIgnoreCase) &&
                            (string)u["password"] == (string)form["password"])
                        : codes.TryRemove((string)form["code"] ?? "", out issued) && (string)issued["client_id"] == (string)form["client_id"] &&
                          ((string)issued["code_challenge"] == "" || Sha256Base64Url((string)form["code_verifier"] ?? "") == (string)issued["code_challenge"])
                            ? (JObject)issued["user"]
                            : null;
                    if (user == null)
                    {
                        return StubState.Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = grant == "password" ? "Wrong email or password." : "Unknown or used code." }, 403);
                    }
                    // A code's sign-in asked for its scope, audience and nonce at authorize.
                    foreach (var name in new[] { "scope", "audience", "nonce" }.Where(n => (string)issued?[n] is { Length: > 0 }))
                    {
                        form[name] = issued[name];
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
                    // Refresh tokens are not rotated and not bound to a client here. Any caller
                    // holding one gets fresh tokens with the stored claims until the token is
                    // revoked.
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
                    var identity = new JObject { ["sub"] = claims["sub"], ["aud"] = form["client_id"], ["name"] = claims["name"], ["email"] = claims["email"] };
                    if (form["nonce"] != null)
                    {
                        identity["nonce"] = form["nonce"];
                    }
                    answer["id_token"] = state.IssueToken(identity, TimeSpan.FromSeconds(lifetime));
                }
                if ((grant == "password" || grant == "authorization_code") && ((string)form["scope"] ?? "").Split(' ').Contains("offline_access"))
                {
                    var refreshToken = Guid.NewGuid().ToString("N");
                    refreshTokens[refreshToken] = claims;
                    answer["refresh_token"] = refreshToken;
                }
                return StubState.Json(answer);
            });
        }

        private static string Sha256Base64Url(string text) =>
            Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(text))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
