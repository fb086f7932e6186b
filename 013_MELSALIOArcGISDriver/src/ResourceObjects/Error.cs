/*
 * Error payload whose defaults are code 0, an empty message and no details, so absent JSON keys
 * leave these instead of nulls; details pass through ErrorDetailsConverter.
 */
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class Error
  {
    public Error()
    {
      Code = 0;
      Message = string.Empty;
      Details = new string[0];
    }

    [JsonProperty("code")]
    public int Code { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("details")]
    [JsonConverter(typeof(ErrorDetailsConverter))]
    public string[] Details { get; set; }
  }
}
