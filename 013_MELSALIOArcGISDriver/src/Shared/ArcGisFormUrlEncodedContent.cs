using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace MELSALIO.ArcGIS.Driver.Shared
{
    /// <summary>
    /// A form body (application/x-www-form-urlencoded) without FormUrlEncodedContent's limit on the
    /// length of a value, since edits and geometries can be large.
    /// </summary>
    public class ArcGisFormUrlEncodedContent : ByteArrayContent
    {
        public ArcGisFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
            : base(Encode(nameValueCollection))
        {
            Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        private static byte[] Encode(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            var pairs = nameValueCollection
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Key))
                .Select(pair => $"{WebUtility.UrlEncode(pair.Key)}={WebUtility.UrlEncode(pair.Value ?? string.Empty)}");
            return Encoding.UTF8.GetBytes(string.Join("&", pairs));
        }
    }
}
