/*
 * Holds the addResults array of per-raster outcomes from a JSON response.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class AddRastersResponse
    {
        [JsonProperty("addResults")]
        public RasterResult[] AddResults { get; set; }
    }
}
