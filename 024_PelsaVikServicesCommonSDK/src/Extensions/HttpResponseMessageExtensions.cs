using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    /// <summary>
    /// Reads a reply's JSON body as T; a non-success reply throws DetailedHttpRequestException.
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        public static async Task<T> ReadContentAsync<T>(this Task<HttpResponseMessage> response)
        {
            return await (await response.ConfigureAwait(false)).ReadContentAsync<T>().ConfigureAwait(false);
        }

        public static async Task<T> ReadContentAsync<T>(this HttpResponseMessage response)
        {
            EnsureSuccess(response);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        public static async Task<T> ReadContentAsync<T>(this Task<HttpResponseMessage> response, IEnumerable<MediaTypeFormatter> formatters)
        {
            return await (await response.ConfigureAwait(false)).ReadContentAsync<T>(formatters).ConfigureAwait(false);
        }

        public static Task<T> ReadContentAsync<T>(this HttpResponseMessage response, IEnumerable<MediaTypeFormatter> formatters)
        {
            EnsureSuccess(response);
            return response.Content.ReadAsAsync<T>(formatters);
        }

        private static void EnsureSuccess(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new DetailedHttpRequestException(response);
            }
        }
    }
}
