/*
 * Per-raster outcome of an add or update: the raster ID, a success flag and, when the server sends
 * one, an error with code and description.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class RasterResult
    {
        [JsonProperty("rasterId")]
        public int RasterId { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// A null error is omitted on write and leaves Error null on read.
        /// </summary>
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public RasterResultError Error { get; set; }
    }

    public class RasterResultError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
