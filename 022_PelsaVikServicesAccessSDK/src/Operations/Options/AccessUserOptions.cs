/*
 * Supplies one optional userId query parameter, then defers to the base options for their shared
 * entries.
 */
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessUserOptions : RequestOptions
    {
        public string UserId { get; set; }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.SetIfNotNullOrEmpty("userId", UserId);
            base.AssignQueryParameters(parameters);
        }
    }
}
