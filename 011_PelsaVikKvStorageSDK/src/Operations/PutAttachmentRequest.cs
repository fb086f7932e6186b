/*
 * Options for uploading an attachment; TenantId adds a tenantId entry to the inherited Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class PutAttachmentRequest : Request
    {
        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public PutAttachmentRequest() : base()
        {
        }
    }
}
