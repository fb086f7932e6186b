/*
 * User levels as shared static instances over ArcGisConstant. The values are the digit strings "1"
 * and "2", not numbers.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    // ReSharper disable once InconsistentNaming
    public class PortalUserLevel : ArcGisConstant
    {
        public static PortalUserLevel One { get; } = new PortalUserLevel("1");
        public static PortalUserLevel Two { get; } = new PortalUserLevel("2");

        public PortalUserLevel(string name)
            : base(name)
        {
        }
    }
}
