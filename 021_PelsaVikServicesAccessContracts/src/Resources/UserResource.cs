/*
 * Response shape for a user; the debugger shows Username, and Id serves as the hypermedia link id.
 * On deserialization, any JSON property that matches no declared member is collected into
 * CustomAttributes. Those properties are written back out on serialization, so extra fields
 * survive a round trip.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [System.Diagnostics.DebuggerDisplay("{Username}")]
    public class UserResource : HypermediaResource
    {
        /// <summary>
        /// IDictionary loaded from the JSON
        /// </summary>
        [ JsonExtensionData ]
        public IDictionary<string, object> CustomAttributes { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        [JsonProperty("portalGroups")]
        public PortalGroup[] PortalGroups { get; set; }

        [JsonProperty("roles")]
        public string[] Roles { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// This is not nullable, so a payload without lastTokenRefresh leaves the default
        /// DateTimeOffset value instead of null.
        /// </summary>
        [JsonProperty("lastTokenRefresh")]
        public DateTimeOffset LastTokenRefresh { get; set; }

        public override string LinkId => Id;
    }
}
