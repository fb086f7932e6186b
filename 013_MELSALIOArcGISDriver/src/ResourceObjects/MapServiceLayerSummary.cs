namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System.ComponentModel;
    using Newtonsoft.Json;

    /// <summary>
    ///     A short version of a layer.
    /// </summary>
    public class MapServiceLayerSummary : IServiceLayerIdentifier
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

        /// <summary>
        ///     Gets identifiers for the sub-layers that belong to this parent layer (group layer). This property does not exist if
        ///     this layer is not a group layer. Read-only.
        /// </summary>
        [JsonProperty("subLayerIds", NullValueHandling = NullValueHandling.Ignore)]
        public int[] SubLayerIds { get; set; }

        /// <summary>
        /// A scale of 0 is left out on write, and an absent field reads back as 0.
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("minScale", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int MinScale { get; set; }

        [DefaultValue(0)]
        [JsonProperty("maxScale", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int MaxScale { get; set; }

        /// <summary>
        /// IgnoreAndPopulate sets -1 when the field is absent and omits -1 on write; the
        /// initializer matches, so constructed and read objects agree.
        /// </summary>
        [DefaultValue(-1)]
        [JsonProperty("parentLayerId", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int ParentLayerId { get; set; } = -1;

        /// <summary>
        /// An absent field reads as true, not false; keep the attribute and the initializer equal.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("defaultVisibility", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public bool DefaultVisibility { get; set; } = true;
    }
}
