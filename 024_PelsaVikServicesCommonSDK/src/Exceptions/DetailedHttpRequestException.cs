using System.Net;
using System.Net.Http;

namespace PelsaVik.Services.Common.SDK.Exceptions
{
    /// <summary>
    /// A non-success reply, with its status, reason and body in the message.
    /// </summary>
    public class DetailedHttpRequestException : HttpRequestException
    {
        public DetailedHttpRequestException(HttpResponseMessage response)
            : base($"{(int)response.StatusCode} {response.ReasonPhrase} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri}: {response.Content?.ReadAsStringAsync().GetAwaiter().GetResult()}")
        {
            StatusCode = response.StatusCode;
        }

        public new HttpStatusCode StatusCode { get; }
    }
}
