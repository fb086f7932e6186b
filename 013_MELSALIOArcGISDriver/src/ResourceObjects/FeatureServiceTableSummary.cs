namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    /// <summary>
    /// Same id and name JSON shape as MapServiceLayerSummary, without the scale, parent or
    /// visibility fields.
    /// </summary>
    public class FeatureServiceTableSummary : IServiceLayerIdentifier
    {
        /// <summary>
        ///     Gets the ID for the layer or table resource (0 to the number of layers and tables 2). Read-only.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        ///     Gets the name of the layer or table resource. Read-only.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
