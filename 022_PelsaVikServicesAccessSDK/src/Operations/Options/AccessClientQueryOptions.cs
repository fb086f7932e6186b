/*
 * Builds query parameters for listing clients page by page: an optional application type, a totals
 * flag, and the page size and index, followed by the base options' entries.
 */
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessClientQueryOptions : RequestOptions
    {
        public string ApplicationType { get; set; }
        internal int PerPage { get; set; } = 50;
        internal int Page { get; set; }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.SetIfNotNullOrEmpty("applicationType", ApplicationType);
            // The interpolated bool formats as "True", so totals are requested on every call.
            parameters.Set("include_totals", $"{true}");
            // With the defaults this writes per_page=50 and Page=0. Both are internal, so only
            // code in this assembly can change them.
            parameters.Set("per_page", $"{PerPage}");
            parameters.Set("Page", $"{Page}");
            base.AssignQueryParameters(parameters);
        }
    }
}
