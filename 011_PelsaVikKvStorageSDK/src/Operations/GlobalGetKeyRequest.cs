/*
 * Options for reading a global key; adds nothing to the base Request.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalGetKeyRequest : Request
    {
        public GlobalGetKeyRequest() : base()
        {
        }
    }
}
