/*
 * Named layer kinds Feature Layer, Table and Group Layer, kept as static instances whose strings,
 * spaces included, go to the ArcGisConstant base.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class LayerType : ArcGisConstant
    {
        public static LayerType FeatureLayer { get; } = new LayerType("Feature Layer");
        public static LayerType Table { get; } = new LayerType("Table");
        public static LayerType GroupLayer { get; } = new LayerType("Group Layer");

        public LayerType(string name) : base(name)
        {
        }
    }
}
