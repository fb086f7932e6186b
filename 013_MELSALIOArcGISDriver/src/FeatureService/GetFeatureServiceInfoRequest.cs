/*
 * Options for getting feature service information; it adds none of its own.
 */
namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    public class GetFeatureServiceInfoRequest : Request
    {
    }
}
