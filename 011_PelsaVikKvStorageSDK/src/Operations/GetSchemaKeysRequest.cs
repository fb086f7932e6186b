/*
 * Options for listing schema keys. Every instance starts with returnSchemaKeys set to true, and
 * TenantId adds a tenantId parameter.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GetSchemaKeysRequest : Request
    {
        public GetSchemaKeysRequest() : base()
        {
            Parameters.Add("returnSchemaKeys", true);
        }

        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }
    }
}
