/*
 * Redline type with a display name, default service settings, and settings overridden per Guid
 * key. The constructor creates both settings objects, so a new instance never has null settings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class RedlineTypeResource : HypermediaResource
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The setter is private, so outside code can change the contents of the settings but not
        /// replace the object.
        /// </summary>
        [JsonProperty("defaultSettings")]
        public RedlineTypeServiceSettings DefaultSettings { get; private set; }

        [JsonProperty("serviceSettings")]
        public IDictionary<Guid, RedlineTypeServiceSettings> ServiceSettings { get; private set; }

        /// <summary>
        /// Creates both settings objects, so a payload that omits those properties still leaves
        /// usable, empty values.
        /// </summary>
        public RedlineTypeResource()
        {
            DefaultSettings = new RedlineTypeServiceSettings();
            ServiceSettings = new Dictionary<Guid, RedlineTypeServiceSettings>();
        }

        public override string LinkId => Id.ToString();
    }
}
