namespace MELSALIO.ArcGIS.Driver.PortalRoot
{
	/// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
	public class GetRootInfoRequest : Request
	{
	}
}
