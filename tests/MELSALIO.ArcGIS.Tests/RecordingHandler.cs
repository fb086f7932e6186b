using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MELSALIO.ArcGIS.Tests
{
    /// <summary>
    /// The transport, keeping each request it sends as "path?query body".
    /// </summary>
    public class RecordingHandler : HttpClientHandler
    {
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Enqueue($"{request.RequestUri.PathAndQuery} {body}");
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
