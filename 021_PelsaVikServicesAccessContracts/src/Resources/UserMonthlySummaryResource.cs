/*
 * Response shape for a monthly user report, holding total users plus a per-role breakdown in
 * RoleCount entries. The debugger shows the report date.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [System.Diagnostics.DebuggerDisplay("{ReportDate}")]
    public class UserMonthlySummaryResource : HypermediaResource
    {
        [JsonProperty("reportDate")]
        public DateTimeOffset ReportDate { get; set; }

        [JsonProperty("totalUsers")]
        public int TotalUsers { get; set; }

        [JsonProperty("userRoles")]
        public RoleCount[] UserRoles { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("timeCreated")]
        public DateTimeOffset TimeCreated { get; set; }

        /// <summary>
        /// Guid.ToString() gives the 36-character hyphenated form, which is used as the link id.
        /// </summary>
        public override string LinkId => Id.ToString();
    }
}
