/*
 * Pairs a response stream with the status and headers of the HTTP response it came from.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public class DownloadStreamResponse
    {
        private readonly HttpResponseMessage _response;

        /// <summary>
        /// Marked obsolete as an error, so any code calling this constructor fails to compile.
        /// </summary>
        [Obsolete("Adding just for backwards compatibility.  Please use the other constructors.", true)]
        public DownloadStreamResponse()
        {
        }

        public DownloadStreamResponse(HttpResponseMessage response, Stream stream)
        {
            this._response = response;
            // Content headers are captured now and are null if the response has no content.
            // Headers, StatusCode and IsSuccessStatusCode are read from the stored response on
            // each access.
            this.ContentHeaders = response.Content?.Headers;
            this.Stream = stream;
        }

        [Obsolete("The HttpResponseMessage is disposed of in some circumstances and may not exist. You must use the Headers and StatusCode properties.", true)]
        public HttpResponseMessage Response { get; set; }

        public HttpResponseHeaders Headers => this._response.Headers;

        public HttpContentHeaders ContentHeaders { get; }

        public HttpStatusCode StatusCode => this._response.StatusCode;

        public bool IsSuccessStatusCode => this._response.IsSuccessStatusCode;

        public Stream Stream { get; set; }
    }
}
