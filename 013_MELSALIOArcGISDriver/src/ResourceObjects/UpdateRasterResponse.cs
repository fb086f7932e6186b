/*
 * Holds the updateResults array of per-raster outcomes as RasterResult objects.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class UpdateRasterResponse
    {
        [JsonProperty("updateResults")]
        public RasterResult[] UpdateResults { get; set; }
    }
}
