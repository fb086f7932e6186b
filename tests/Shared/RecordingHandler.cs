/*
 * Wraps the real HTTP transport, recording each request and throwing for the first FailuresLeft
 * sends; CountTo counts recorded requests by path suffix.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Tests
{
    /// <summary>
    /// The transport, keeping each request it sends; it can fail the first few sends.
    /// </summary>
    public class RecordingHandler : HttpClientHandler
    {
        public ConcurrentQueue<HttpRequestMessage> Requests { get; } = new ConcurrentQueue<HttpRequestMessage>();

        public int FailuresLeft { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Queued before the failure check, so failed attempts are recorded too.
            Requests.Enqueue(request);
            // With FailuresLeft 2, the first two sends throw and the third goes through.
            if (FailuresLeft-- > 0)
            {
                throw new HttpRequestException("connection reset");
            }
            return base.SendAsync(request, cancellationToken);
        }

        public int CountTo(string path) => Requests.Count(r => r.RequestUri.AbsolutePath.EndsWith(path));
    }
}
