/*
 * Options for global key writes. Encrypt sets the encrypt flag through Parameters.Set, and
 * IfMatchETag adds the etag as given, without parsing, as an If-Match header.
 */
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalPutKeyRequest : Request
    {
        public void Encrypt()
        {
            Parameters.Set("encrypt", true);
        }

        public void IfMatchETag(string etag)
        {
            Headers.Add(HttpHeaderNames.IfMatch, etag);
        }

        public GlobalPutKeyRequest()
        {
        }
    }
}
