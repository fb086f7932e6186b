/*
 * Named client ID kinds referer, ip and requestip, each kept as a static instance built from its
 * wire string.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ClientIdType : ArcGisConstant
    {
        public static ClientIdType Referer { get; } = new ClientIdType("referer");
        public static ClientIdType Ip { get; } = new ClientIdType("ip");
        public static ClientIdType RequestIp { get; } = new ClientIdType("requestip");

        /// <summary>
        /// Public, so names other than the three shown can also be built.
        /// </summary>
        public ClientIdType(string name) : base(name)
        {
        }
    }
}
