/*
 * Options for key writes. Encrypt sets the encrypt flag with Parameters.Set, TenantId adds a
 * tenantId parameter, and IfMatchETag adds the etag unparsed as an If-Match header.
 */
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class PutKeyRequest : Request
    {
        public void Encrypt()
        {
            Parameters.Set("encrypt", true);
        }

        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public void IfMatchETag(string etag)
        {
            Headers.Add(HttpHeaderNames.IfMatch, etag);
        }

        public PutKeyRequest() : base()
        {
        }
    }
}
