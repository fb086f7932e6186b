namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Newtonsoft.Json;

    /// <summary>
    /// Id is a string, not a number; Domains is null when the field is absent.
    /// </summary>
    [DebuggerDisplay("Name = {Name}")]
    public class SubType
    {
        /// <summary>
        ///     Gets an identifier unique to the sub-type.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        ///     Gets an alias for the sub-type.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets the domains of the sub-type.
        /// </summary>
        [JsonProperty("domains")]
        public Dictionary<string, Domain> Domains { get; set; }
    }
}
