/*
 * Options for downloads under api/v1/my; IfNoneMatch parses the etag with EntityTagHeaderValue and
 * adds it as an If-None-Match header.
 */
using System.Net.Http.Headers;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyDownloadAttachmentRequest : Request
    {
        public void IfNoneMatch(string etag)
        {
            var val = new EntityTagHeaderValue(etag);
            Headers.Add("If-None-Match", val.ToString());
        }

        public MyDownloadAttachmentRequest() : base()
        {
        }
    }
}
