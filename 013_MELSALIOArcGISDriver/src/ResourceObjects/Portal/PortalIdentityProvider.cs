/*
 * Identity providers for PortalUser.Provider, as shared static instances over ArcGisConstant
 * holding arcgis, enterprise, facebook and google. Other names can still be built through the
 * public constructor.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalIdentityProvider : ArcGisConstant
    {
        public static PortalIdentityProvider ArcGis { get; } = new PortalIdentityProvider("arcgis");
        public static PortalIdentityProvider Enterprise { get; } = new PortalIdentityProvider("enterprise");
        public static PortalIdentityProvider Facebook { get; } = new PortalIdentityProvider("facebook");
        public static PortalIdentityProvider Google { get; } = new PortalIdentityProvider("google");

        public PortalIdentityProvider(string name)
            : base(name)
        {
        }
    }
}
