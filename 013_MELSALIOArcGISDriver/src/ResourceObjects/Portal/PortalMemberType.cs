/*
 * Member types for PortalUserMembership.MemberType, as shared static instances over
 * ArcGisConstant. Administrator holds the short name admin, while None, Owner and Member hold
 * their lowercase names.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalMemberType : ArcGisConstant
    {
        public static PortalMemberType None { get; } = new PortalMemberType("none");
        public static PortalMemberType Owner { get; } = new PortalMemberType("owner");
        public static PortalMemberType Member { get; } = new PortalMemberType("member");
        public static PortalMemberType Administrator { get; } = new PortalMemberType("admin");

        public PortalMemberType(string name)
            : base(name)
        {
        }
    }
}
