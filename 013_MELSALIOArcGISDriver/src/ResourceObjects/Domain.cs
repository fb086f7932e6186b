/*
 * Field domain read from JSON, with its coded values indexed by code. Each assignment of
 * CodedValues rebuilds the lookup, so TryGetCodedValue reflects the last array assigned, not later
 * edits made inside that array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  [DebuggerDisplay("Name = {Name}")]
  public class Domain
  {
    private CodedValue[] _codedValues;
    private Dictionary<string, CodedValue> _codedValueLookup;

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("codedValues")]
    public CodedValue[] CodedValues
    {
      get { return _codedValues; }
      set
      {
        _codedValues = value;
        // ToDictionary throws on a duplicate or null code, so such an array cannot be assigned.
        _codedValueLookup = value?.ToDictionary(cv => cv.Code);
      }
    }

    [JsonProperty("range")]
    public double?[] Range { get; set; }

    /// <summary>
    /// Returns false with a null name when no coded values are set or the code is absent; a null
    /// code throws from the dictionary.
    /// </summary>
    public bool TryGetCodedValue(string code, out string value)
    {
      if (_codedValueLookup == null)
      {
        value = null;
        return false;
      }
      CodedValue cv;
      if (_codedValueLookup.TryGetValue(code, out cv))
      {
        value = cv.Name;
        return true;
      }
      value = null;
      return false;
    }
  }
}
