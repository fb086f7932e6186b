/*
 * Builds query parameters for a client-grant lookup by writing the client id and audience, then
 * letting the base options add their entries.
 */
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessClientGrantQueryOptions : RequestOptions
    {
        public string ClientId { get; set; }
        /// <summary>
        /// Has a fixed default, so callers who never set it still supply a non-empty audience.
        /// </summary>
        public string Audience { get; set; } = "https://services.example/api/v1/";

        protected override void AssignQueryParameters(NameValueCollection parameters)
        { 
            parameters.SetIfNotNullOrEmpty("clientId", ClientId);
            parameters.SetIfNotNullOrEmpty("audience", Audience);
            base.AssignQueryParameters(parameters);
        }
    }
}
