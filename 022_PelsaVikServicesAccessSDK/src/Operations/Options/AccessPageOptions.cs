/*
 * Writes a date range into a pageable request's query, both ends in round-trip ISO 8601 form with
 * offset.
 */
using System;
using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessPageOptions : PageableRequestOptions
    {
        public DateTimeOffset StartDateTime { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            // The start date is always written; if it was never assigned, DateTimeOffset's minimum
            // value is sent.
            parameters.Set("startDate", StartDateTime.ToString("o"));
            // When EndDateTime has no value, the ?. expression yields null instead of a formatted
            // date.
            parameters.SetIfNotNullOrEmpty("endDate", EndDateTime?.ToString("o"));
            base.AssignQueryParameters(parameters);
        }
    }
}
