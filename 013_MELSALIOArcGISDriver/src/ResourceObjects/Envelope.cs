/*
 * Rectangular extent from minimum and maximum x and y, inheriting Geometry. PutCoords sets all
 * four values without checking that min is at most max, and ToArray returns them in xmin, ymin,
 * xmax, ymax order.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <remarks>
  /// Reference: http://resources.arcgis.com/en/help/arcgis-rest-api/#/Geometry_object/02r3000000n1000000/
  /// </remarks>
  public class Envelope : Geometry
  {
    [JsonProperty("xmin")]
    public double XMin { get; set; }

    [JsonProperty("ymin")]
    public double YMin { get; set; }

    [JsonProperty("xmax")]
    public double XMax { get; set; }

    /// <summary>
    /// Maximum value of the y coordinate.
    /// </summary>
    [JsonProperty("ymax")]
    public double YMax { get; set; }

    public void PutCoords(double xmin, double ymin, double xmax, double ymax)
    {
      XMin = xmin;
      YMin = ymin;
      XMax = xmax;
      YMax = ymax;
    }

    public double[] ToArray()
    {
      return new[] { XMin, YMin, XMax, YMax };
    }
  }
}
