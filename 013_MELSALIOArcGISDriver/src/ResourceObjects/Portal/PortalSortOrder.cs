/*
 * Sort orders for PortalGroup.SortOrder, holding the short names asc and desc over the
 * ArcGisConstant base.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalSortOrder : ArcGisConstant
    {
        public static PortalSortOrder Ascending { get; } = new PortalSortOrder("asc");
        public static PortalSortOrder Descending { get; } = new PortalSortOrder("desc");

        public PortalSortOrder(string name)
            : base(name)
        {
        }
    }
}
