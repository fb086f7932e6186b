/*
 * Named capability values for feature service layers, built on ArcGisConstant, which receives the
 * name from the constructor. Each static property creates one shared instance when the type
 * initializes and returns that same instance on every read. The public constructor also allows
 * names that are not listed here.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// ArcGIS Feature Service Layer Capabilities
  /// </summary>
  public class FeatureServiceCapability : ArcGisConstant
  {
    public FeatureServiceCapability(string name) : base(name)
    {
    }

    public static FeatureServiceCapability Query { get; } = new FeatureServiceCapability("Query");

    public static FeatureServiceCapability Create { get; } = new FeatureServiceCapability("Create");

    public static FeatureServiceCapability Update { get; } = new FeatureServiceCapability("Update");

    public static FeatureServiceCapability Delete { get; } = new FeatureServiceCapability("Delete");

    public static FeatureServiceCapability Editing { get; } = new FeatureServiceCapability("Editing");

    public static FeatureServiceCapability Sync { get; } = new FeatureServiceCapability("Sync");

    public static FeatureServiceCapability Extract { get; } = new FeatureServiceCapability("Extract");

    public static FeatureServiceCapability Uploads { get; } = new FeatureServiceCapability("Uploads");
  }
}
