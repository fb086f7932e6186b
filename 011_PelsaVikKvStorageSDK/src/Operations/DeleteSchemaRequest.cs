/*
 * Options for deleting a schema; TenantId adds a tenantId entry to the inherited Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class DeleteSchemaRequest : Request
    {
        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public DeleteSchemaRequest() : base()
        {
        }
    }
}
