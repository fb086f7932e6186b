/*
 * Request to change a redline type's display name, its default settings, and settings held per
 * Guid key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class ModifyRedlineTypeParameters
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("defaultSettings")]
        public RedlineTypeServiceSettings DefaultSettings { get; set; }

        /// <summary>
        /// Guid keys appear as JSON property names in their string form.
        /// </summary>
        [JsonProperty("serviceSettings")]
        public IDictionary<Guid, RedlineTypeServiceSettings> ServiceSettings { get; set; }
    }
}
