/*
 * Carries only the id and name of a table, mapped to the JSON keys id and name.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class MapServiceTableSummary : IServiceLayerIdentifier
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
