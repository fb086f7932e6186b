// The stub server's shared state (seed data, issued tokens) and helpers; the stub server stands in for the
// product's cloud services.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace ServiceStubs
{
    /// <summary>
    /// What the areas share: the seed data (with "{base}" replaced by the server's own address),
    /// the tokens the sign-in area issued, and small JSON helpers.
    /// </summary>
    public class StubState
    {
        private readonly Lazy<string> _baseUrl;
        private readonly Lazy<JObject> _seed;
        private readonly ConcurrentDictionary<string, JObject> _issuedTokens = new ConcurrentDictionary<string, JObject>();

        public StubState(string seedJson, Func<string> address)
        {
            _baseUrl = new Lazy<string>(() => address().TrimEnd('/'));
            _seed = new Lazy<JObject>(() => JObject.Parse(seedJson.Replace("{base}", BaseUrl)));
        }

        /// <summary>The server's own address, without a trailing slash.</summary>
        public string BaseUrl => _baseUrl.Value;

        public JObject Seed => _seed.Value;

        /// <summary>
        /// Issues an unsigned JWT with the given claims and an expiry, and remembers it as valid.
        /// </summary>
        public string IssueToken(JObject claims, TimeSpan lifetime)
        {
            var payload = (JObject)claims.DeepClone();
            payload["iss"] = BaseUrl + "/auth/";
            payload["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            payload["exp"] = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds();
            payload["jti"] = Guid.NewGuid().ToString("N");
            var token = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToString(Newtonsoft.Json.Formatting.None)) + ".";
            _issuedTokens[token] = payload;
            return token;
        }

        /// <summary>
        /// The claims of the request's bearer token when this server issued it and it has not
        /// expired; otherwise null.
        /// </summary>
        public JObject Caller(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return _issuedTokens.TryGetValue(header.Substring(7).Trim(), out var claims) &&
                   claims.Value<long>("exp") > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                ? claims
                : null;
        }

        /// <summary>Endpoint filter that answers 401 unless <see cref="Caller"/> finds a valid token.</summary>
        public async ValueTask<object> RequireCaller(EndpointFilterInvocationContext context, EndpointFilterDelegate next) =>
            Caller(context.HttpContext) == null ? Results.Unauthorized() : await next(context);

        /// <summary>The tenant named by the tenantId query parameter, else the caller's token tenant.</summary>
        public string TenantOf(HttpContext context)
        {
            var asked = context.Request.Query["tenantId"].ToString();
            return asked.Length > 0 ? asked : (string)Caller(context)[WelriNor.TenantId];
        }

        public static IResult Json(JToken body, int status = 200) =>
            Results.Content(body.ToString(Newtonsoft.Json.Formatting.None), "application/json", Encoding.UTF8, status);

        public static async Task<JToken> ReadJson(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        public static JObject Link(string rel, string href, string verb) =>
            new JObject { ["rel"] = rel, ["href"] = href, ["verb"] = verb };

        private static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
