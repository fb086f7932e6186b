// Stand-in for Clowd.Squirrel's Squirrel.Sources.HttpClientFileDownloader: fetches release feed files over
// HTTP through an HttpClient that subclasses may build themselves (CreateHttpClient / CreateHttpClientHandler).
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Squirrel.Sources
{
    public class HttpClientFileDownloader
    {
        /// <summary>The User-Agent sent with every request.</summary>
        public static ProductInfoHeaderValue UserAgent { get; } = new ProductInfoHeaderValue("Squirrel", typeof(HttpClientFileDownloader).Assembly.GetName().Version.ToString());

        /// <summary>
        /// The public downloader also takes a progress callback and authorization and accept
        /// values; this stub takes none and always passes null for both headers.
        /// </summary>
        public virtual async Task DownloadFile(string url, string targetFile)
        {
            using (var client = CreateHttpClient(null, null))
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                using (var target = File.Create(targetFile))
                {
                    await response.Content.CopyToAsync(target).ConfigureAwait(false);
                }
            }
        }

        public virtual async Task<string> DownloadString(string url)
        {
            using (var client = CreateHttpClient(null, null))
            {
                return await client.GetStringAsync(url).ConfigureAwait(false);
            }
        }

        protected virtual HttpMessageHandler CreateHttpClientHandler()
        {
            return new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
        }

        protected virtual HttpClient CreateHttpClient(string authorization, string accept)
        {
            var client = new HttpClient(CreateHttpClientHandler(), disposeHandler: true);
            client.DefaultRequestHeaders.UserAgent.Add(UserAgent);
            if (authorization != null)
            {
                client.DefaultRequestHeaders.Add("Authorization", authorization);
            }
            if (accept != null)
            {
                client.DefaultRequestHeaders.Add("Accept", accept);
            }
            return client;
        }
    }
}
