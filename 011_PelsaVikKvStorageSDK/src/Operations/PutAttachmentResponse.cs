/*
 * Holds the status code, the response and content headers, and the converted body of an attachment
 * upload. One constructor reads these from an HttpResponseMessage. The other takes them one by
 * one, as PutAttachmentAsync in both operations classes does after converting the body to
 * KeyValueResource.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class PutAttachmentResponse<T>
    {
        public PutAttachmentResponse(HttpResponseMessage response, T content)
        {
            StatusCode = response.StatusCode;
            Headers = response.Headers;
            ContentHeaders = response.Content.Headers;
            Content = content;
        }

        public PutAttachmentResponse(HttpResponseHeaders responseHeaders, HttpContentHeaders contentHeaders,
            HttpStatusCode statusCode, T content)
        {
            StatusCode = statusCode;
            Headers = responseHeaders;
            ContentHeaders = contentHeaders;
            Content = content;
        }

        public T Content { get; }

        public HttpResponseHeaders Headers { get; }

        public HttpContentHeaders ContentHeaders { get; }

        public HttpStatusCode StatusCode { get; }
    }
}
