using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// TimeZone is kept as text; nothing here checks it against the list of valid zone IDs.
  /// </summary>
  public class DateFieldsTimeReference
  {
    /// <summary>
    /// A string value for time zone.
    /// Time zone is expressed as a valid Olson time zone ID.
    /// Examples are: America/New_York, America/Sao_Paulo, Asia/Dhaka, and Europe/London.
    /// </summary>
    /// <remarks>
    /// For a complete list of valid values, refer to Table 7-3 of
    /// TR35-12 Unicode Locale Data Markup Language (http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/tdf35_12_5.html#Human_Readable_IDs).
    /// </remarks>
    [JsonProperty("timeZone")]
    public string TimeZone { get; set; }

    /// <summary>
    /// When the key is absent this stays false.
    /// </summary>
    [JsonProperty("respectsDaylightSaving")]
    public bool RespectsDaylightSaving { get; set; }
  }
}
