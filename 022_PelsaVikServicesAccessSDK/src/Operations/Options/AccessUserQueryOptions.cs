/*
 * Builds query parameters for a paged user search: search text, a totals flag, page size and
 * index, and an optional connection, followed by the base options' entries.
 */
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessUserQueryOptions : RequestOptions
    {
        public string Query { get; set; }
        internal int PerPage { get; set; } = 50;
        internal int Page { get; set; }
        internal string Connection { get; set; } 

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            // A null Query becomes an empty string before the call, so the helper receives ""
            // rather than null.
            parameters.SetIfNotNullOrEmpty("q", Query ?? "");
            parameters.Set("include_totals", $"{true}");
            parameters.Set("per_page", $"{PerPage}");
            // With the defaults this writes per_page=50 and page=0.
            parameters.Set("page", $"{Page}");
            parameters.SetIfNotNullOrEmpty("connection", Connection ?? "");
            base.AssignQueryParameters(parameters);
        }
    }
}
