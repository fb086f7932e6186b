/*
 * Adds an optional role filter on top of the date-range paging options.
 */
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessPageRoleOptions : AccessPageOptions
    {
        public string Role { get; set; }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.SetIfNotNullOrEmpty("role", Role);
            // The base call then writes the start and end dates.
            base.AssignQueryParameters(parameters);
        }
    }

}
