/*
 * Request options that add a user id and a fixed refresh-token type to the query string, ahead of
 * the base parameters.
 */
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;
using System.Collections.Specialized;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class DeviceOptions : RequestOptions
    {
        public string UserId { get; set; } = null;

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.Set("userId", UserId);
            // The type value is a constant, so every request carries it.
            parameters.SetIfNotNullOrEmpty("type", "refresh_token");
            base.AssignQueryParameters(parameters);
        }
    }
}
