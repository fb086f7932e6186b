/*
 * Preferred views for PortalUser.PreferredView. Unlike the other portal constants, the names Web
 * and GIS are capitalized.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalPreferredView : ArcGisConstant
    {
        public static PortalPreferredView Web { get; } = new PortalPreferredView("Web");
        public static PortalPreferredView GIS { get; } = new PortalPreferredView("GIS");

        public PortalPreferredView(string name)
            : base(name)
        {
        }
    }
}
