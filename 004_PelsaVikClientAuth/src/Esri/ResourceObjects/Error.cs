/*
 * JSON shape of the "error" object in ArcGIS responses; fields absent from the JSON keep code 0,
 * extended code 0 and an empty message.
 */
using Newtonsoft.Json;

namespace PelsaVik.Client.Auth.Esri.ResourceObjects
{
    internal class Error
    {
        public Error()
        {
            Code = 0;
            ExtendedCode = 0;
            Message = string.Empty;
        }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("extendedCode")]
        public int ExtendedCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
