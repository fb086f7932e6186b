namespace MELSALIO.ArcGIS.Driver.Server
{
	/// <summary>
	/// Represents a request for an ArcGIS Server's information.
	/// </summary>
	public class GetServerInfoRequest : Request
	{
	}
}
