/*
 * Options for attachment uploads under api/v1/my; adds nothing to the base Request.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyPutAttachmentRequest : Request
    {
        public MyPutAttachmentRequest() : base()
        {
        }
    }
}
