/*
 * Unit systems for PortalUser.Units, as shared static instances over ArcGisConstant holding the
 * names english and metric.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalUnitsOfMeasure : ArcGisConstant
    {
        public static PortalUnitsOfMeasure English { get; } = new PortalUnitsOfMeasure("english");
        public static PortalUnitsOfMeasure Metric { get; } = new PortalUnitsOfMeasure("metric");

        public PortalUnitsOfMeasure(string name)
            : base(name)
        {
        }
    }
}
