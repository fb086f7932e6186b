using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// The answer of a layer query, with the id of the layer that was queried.
    /// </summary>
    public class QueryLayerResult : LayerQueryResponse
    {
        [JsonIgnore]
        public int LayerId { get; set; }
    }
}
