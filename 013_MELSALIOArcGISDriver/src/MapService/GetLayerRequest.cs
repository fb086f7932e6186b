/*
 * Adds no setters, so layer requests carry only base Request parameters.
 */
namespace MELSALIO.ArcGIS.Driver.MapService
{
	public class GetLayerRequest : Request
	{
	}
}
