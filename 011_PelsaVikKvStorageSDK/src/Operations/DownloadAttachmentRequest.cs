/*
 * Options for downloading an attachment. TenantId adds a tenantId parameter, and IfNoneMatch turns
 * an etag into an If-None-Match header.
 */
using System.Net.Http.Headers;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class DownloadAttachmentRequest : Request
    {
        public void TenantId(string tenantId)
        {
            Parameters.Add("tenantId", tenantId);
        }

        public void IfNoneMatch(string etag)
        {
            // EntityTagHeaderValue needs a quoted tag such as "\"abc\"" and throws FormatException
            // otherwise, so no header is added.
            var val = new EntityTagHeaderValue(etag);
            Headers.Add("If-None-Match", val.ToString());
        }

        public DownloadAttachmentRequest() : base()
        {
        }
    }
}
