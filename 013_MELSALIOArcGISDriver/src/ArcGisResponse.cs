/*
 * Wraps a typed response body together with the status code, reason phrase and headers copied from
 * an HttpResponseMessage, so callers can read both from one object.
 */
using System;
using System.Net;
using System.Net.Http.Headers;

namespace MELSALIO.ArcGIS.Driver
{
    public class ArcGisResponse<TContent>
    {
        public ArcGisResponse(System.Net.Http.HttpResponseMessage responseMessage, TContent content)
        {
            // A null message throws before any property is set; the content itself may be null.
            if (responseMessage == null) throw new ArgumentNullException(nameof(responseMessage));

            StatusCode   = responseMessage.StatusCode;
            ReasonPhrase = responseMessage.ReasonPhrase;
            Headers      = responseMessage.Headers;
            Content      = content;
        }

        public HttpStatusCode         StatusCode   { get; }
        public string                 ReasonPhrase { get; }
        public HttpResponseHeaders    Headers      { get; }
        public TContent               Content      { get; }
    }
}
