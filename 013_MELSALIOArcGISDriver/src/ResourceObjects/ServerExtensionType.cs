/*
 * Lists server extension kinds as shared static instances. Each is built from a name string passed
 * to the ArcGisConstant base.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class ServerExtensionType : ArcGisConstant
    {
        /// <summary>
        /// The public constructor lets callers name extension types that are not listed here.
        /// </summary>
        public ServerExtensionType(string name) : base(name)
        { }

        public static ServerExtensionType FeatureServer { get; } = new ServerExtensionType("FeatureServer");

        public static ServerExtensionType KmlServer { get; } = new ServerExtensionType("KmlServer");

        public static ServerExtensionType MobileServer { get; } = new ServerExtensionType("MobileServer");

        /// <summary>
        /// The strings for WCSServer, WFSServer, WMSServer and NAServer keep upper-case letters, so
        /// they differ in case from their property names.
        /// </summary>
        public static ServerExtensionType WcsServer { get; } = new ServerExtensionType("WCSServer");

        public static ServerExtensionType WfsServer { get; } = new ServerExtensionType("WFSServer");

        public static ServerExtensionType WmsServer { get; } = new ServerExtensionType("WMSServer");

        public static ServerExtensionType NaServer { get; } = new ServerExtensionType("NAServer");

        public static ServerExtensionType SchematicsServer { get; } = new ServerExtensionType("SchematicsServer");
    }
}
