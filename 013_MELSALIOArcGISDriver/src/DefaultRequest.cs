/*
 * Exposes a request's protected Parameters publicly, so callers can edit them directly.
 */
namespace MELSALIO.ArcGIS.Driver
{
    public class DefaultRequest : Request
    {
        public ParameterCollection DefaultParameters => Parameters;
    }
}
