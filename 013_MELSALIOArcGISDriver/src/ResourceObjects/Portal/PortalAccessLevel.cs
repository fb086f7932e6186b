/*
 * Access levels as shared static instances over the ArcGisConstant base, holding the names
 * private, org and public. The public constructor also allows other names.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalAccessLevel : ArcGisConstant
    {
        public static PortalAccessLevel Private { get; } = new PortalAccessLevel("private");
        public static PortalAccessLevel Organization { get; } = new PortalAccessLevel("org");
        public static PortalAccessLevel Public { get; } = new PortalAccessLevel("public");

        public PortalAccessLevel(string name)
            : base(name)
        {
        }
    }
}
