/*
 * Options for reading a schema; TenantId adds a tenantId entry to Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GetSchemaRequest : Request
    {
        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public GetSchemaRequest()
        {
        }
    }
}
