using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Reads the JSON body whatever the status, since ArcGIS reports failures as an
        /// {"error":{...}} body that callers inspect (498/499 retry, ArcGisException). A failure
        /// status whose body is not JSON throws HttpRequestException.
        /// </summary>
        public static async Task<T> ReadContentAsync<T>(this HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException) when (!response.IsSuccessStatusCode)
            {
                response.EnsureSuccessStatusCode();
                throw;
            }
        }
    }
}
