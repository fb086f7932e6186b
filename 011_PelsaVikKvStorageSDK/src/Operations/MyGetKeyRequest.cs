/*
 * Options for reading a key under api/v1/my; adds nothing to the base Request.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyGetKeyRequest : Request
    {
        public MyGetKeyRequest() : base()
        {
        }
    }
}
