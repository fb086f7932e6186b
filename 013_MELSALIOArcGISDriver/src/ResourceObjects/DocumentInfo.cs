/*
 * Document metadata whose text fields start empty rather than null. Keywords has no default and
 * goes through ArcGisCsvStringConverter; the other properties carry no JsonProperty, so they
 * serialize under their C# names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class DocumentInfo
  {
    public DocumentInfo()
    {
      // The defaults in the formats are blank and not left out.
      Title = string.Empty;
      Author = string.Empty;
      Comments = string.Empty;
      Subject = string.Empty;
      Category = string.Empty;
    }

    public string Title { get; set; }

    public string Author { get; set; }

    public string Comments { get; set; }

    public string Subject { get; set; }

    public string Category { get; set; }

    [JsonConverter(typeof(ArcGisCsvStringConverter))]
    public IReadOnlyList<string> Keywords { get; set; }
  }
}
