using Newtonsoft.Json;
using System.Diagnostics;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// Numeric JSON codes are read into the string Code, and Domain indexes coded values by this
  /// text.
  /// </summary>
  [DebuggerDisplay("Name = {Name}")]
  public class CodedValue
  {
    /// <summary>
    /// A string representing the coded value.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// <para>The code. In the example above, 1, 2, and 3 are the codes.</para>
    /// <para>Codes can also be string but, in this case, they are numerical values that correspond to the name.</para>
    /// </summary>
    [JsonProperty("code")]
    public string Code { get; set; }
  }
}
