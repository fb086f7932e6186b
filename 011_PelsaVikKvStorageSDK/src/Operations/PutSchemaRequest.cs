/*
 * Options for writing a schema; TenantId adds a tenantId entry to the inherited Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class PutSchemaRequest : Request
    {
        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public PutSchemaRequest() : base()
        {
        }
    }
}
