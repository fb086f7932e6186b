/*
 * Options for listing keys. Recursive adds a recursive flag and TenantId adds a tenantId value to
 * the inherited Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class ListKeysRequest : Request
    {
        public void Recursive(bool recursive)
        {
            Parameters.Add("recursive", recursive);
        }

        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public ListKeysRequest()
        {
        }
    }
}
