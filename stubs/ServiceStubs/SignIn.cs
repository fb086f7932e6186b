// Stand-in for the sign-in service's connections and userinfo and the Access service's users/self, part of the
// stub server.
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace ServiceStubs
{
    /// <summary>
    /// Sign-in stand-in, the parts a desktop sign-in reads: an application's connections (seed.json "connections",
    /// each enabled for the client ids it lists), the caller's profile (userinfo) and, on the Access service, the
    /// caller's own record with its identity-provider identities (seed.json "users").
    /// </summary>
    public partial class Program
    {
        static partial void MapSignIn(WebApplication app, StubState state)
        {
            JObject SeedUser(JObject caller) => caller == null
                ? null
                : state.Seed["users"].Children<JObject>().FirstOrDefault(u => (string)u["userId"] == (string)caller["sub"]);

            // The desktop sign-in asks for the list at the server's root ("/public/api/...").
            foreach (var prefix in new[] { "/auth", "" })
            {
                app.MapGet(prefix + "/public/api/{clientId}/connections", (string clientId) => StubState.Json(new JArray(
                    (state.Seed["connections"] ?? new JArray()).Children<JObject>()
                        .Where(c => c["enabledClients"].Values<string>().Contains(clientId))
                        .Select(c => new JObject { ["name"] = c["name"], ["strategy"] = c["strategy"], ["status"] = c["status"], ["domain"] = c["domain"] }))));
            }

            app.MapGet("/auth/userinfo", (HttpContext context) =>
            {
                var caller = state.Caller(context);
                var user = SeedUser(caller);
                return user == null
                    ? Results.Unauthorized()
                    : StubState.Json(new JObject
                    {
                        ["sub"] = user["userId"],
                        ["name"] = user["name"],
                        ["email"] = user["email"],
                        ["picture"] = state.BaseUrl + "/auth/picture.png",
                        [WelriNor.TenantId] = caller[WelriNor.TenantId],
                        [WelriNor.TenantIds] = new JArray(user["tenantId"]),
                        [ClaimTypes.Role] = user["roles"]
                    });
            });

            // The profile picture userinfo points at: a blank image, as no art is rebuilt.
            app.MapGet("/auth/picture.png", () => Results.File(BlankPng(64, 64), "image/png"));

            // The literal "self" segment wins over the Access area's users/{id} route.
            app.MapGet("/access/api/v1/users/self", (HttpContext context) =>
            {
                var user = SeedUser(state.Caller(context));
                return user == null
                    ? Results.Unauthorized()
                    : StubState.Json(new JObject
                    {
                        ["user_id"] = user["userId"],
                        ["email"] = user["email"],
                        ["name"] = user["name"],
                        ["identities"] = user["identities"] ?? new JArray()
                    });
            });
        }
    }
}
