namespace MELSALIO.ArcGIS.Driver.Server
{
	/// <summary>
	/// Represents a request for an ArcGIS Server's health information.
	/// </summary>
	public class HealthCheckRequest : Request
	{
	}
}
