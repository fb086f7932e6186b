/*
 * Options for key writes under api/v1/my. Encrypt sets the encrypt flag through Parameters.Set,
 * and IfMatchETag adds the etag, unparsed, as an If-Match header.
 */
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyPutKeyRequest : Request
    {
        public void Encrypt()
        {
            Parameters.Set("encrypt", true);
        }

        public void IfMatchETag(string etag)
        {
            Headers.Add(HttpHeaderNames.IfMatch, etag);
        }

        public MyPutKeyRequest() : base()
        {
        }
    }
}
