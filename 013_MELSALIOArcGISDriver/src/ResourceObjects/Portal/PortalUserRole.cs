/*
 * Roles for PortalUser.Role, as shared static instances over ArcGisConstant holding org_admin,
 * org_publisher and org_user. Other names can be built with the public constructor.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalUserRole : ArcGisConstant
    {
        public static PortalUserRole Administrator { get; } = new PortalUserRole("org_admin");
        public static PortalUserRole Publisher { get; } = new PortalUserRole("org_publisher");
        public static PortalUserRole User { get; } = new PortalUserRole("org_user");

        public PortalUserRole(string name)
            : base(name)
        {
        }
    }
}
