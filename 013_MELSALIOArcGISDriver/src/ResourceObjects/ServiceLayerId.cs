using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// Lightly serialized piece of a <see cref="T:SE.ArcGIS.Driver.ResourceObjects.ILayerSchema"/> object that contains the layer's Id and Name
    /// </summary>
    public class ServiceLayerId : IServiceLayerIdentifier
    {
        /// <summary>
        /// Unique ID. Map/feature service layers represent ID of layer or table resource
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Name of layer. Layer resources represent Name of layer or table within map service or feature service
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
