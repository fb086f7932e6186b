/*
 * Helpers for reading HTTP responses: header lookups and converting a body into a JToken. A
 * successful response is parsed as JSON, with gzip undone first when the content encoding says so.
 * A failed response is never read; its status code and reason phrase become an object holding a
 * single "error" property instead, so callers can look for "error" in both cases.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Auth.Esri.ResourceObjects;

namespace PelsaVik.Client.Auth.Extensions
{
    internal static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Returns only the first value when a header repeats, and null when the header is absent.
        /// </summary>
        public static string GetHeaderValue(this HttpResponseMessage response, string name)
        {
            string headerValue = null;

            if (response.Headers.TryGetValues(name, out var values))
            {
                headerValue = values.FirstOrDefault();
            }

            return headerValue;
        }

        public static T GetHeaderValueAs<T>(this HttpResponseMessage response, string name)
        {
            // A missing header yields default(T), for example 0 when T is int; "42" read as int
            // yields 42 through the type's TypeDescriptor converter.
            T returnValue = default(T);
            var headerValue = response.GetHeaderValue(name);

            if (headerValue != null)
            {
                returnValue = (T) TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(headerValue);
            }

            return returnValue;
        }

        public static async Task<JToken> ReadContentAsync(this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            JToken content;

            if (response.IsSuccessStatusCode)
            {
                // Only an explicit length of 0 counts as empty; an unknown length (null) still
                // goes on to parsing.
                if (response.Content == null || response.Content.Headers.ContentLength == 0)
                {
                    content = new JObject();
                }
                else
                {
                    var mime = response.Content.Headers.ContentType?.MediaType;

                    switch (mime?.ToLowerInvariant())
                    {
                        case "application/json":
                        // Plain-text bodies are parsed as JSON too; any other media type,
                        // including none at all, is rejected below.
                        case "text/plain":
                            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                            if (IsCompressedStream(response))
                                stream = new GZipStream(stream, CompressionMode.Decompress);

                            // See "/service?f=json"
                            // DockerisedAGS sometimes returns json with trailing new line
                            using (var streamReader = CreateStreamReader(stream, true))
                            using (var jsonReader = new JsonTextReader(streamReader))
                            {
                                // Together with leaveOpen on the reader, the readers here do not
                                // close the response stream.
                                jsonReader.CloseInput = false;
                                content = await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
                            }
                            break;
                        default:

                            throw new HttpRequestException($"Unsupported media type: '{mime}'");
                    }
                }
            }
            else
            {
                content = CreateErrorObject(response);
            }

            return content;
        }

        private static bool IsCompressedStream(HttpResponseMessage response)
        {
            // Any gzip entry in Content-Encoding, in any letter case, counts as compressed.
            return response.Content.Headers.ContentEncoding.Any(x => x.Equals("gzip", StringComparison.OrdinalIgnoreCase));
        }

        private static JToken CreateErrorObject(HttpResponseMessage response)
        {
            var request = response.RequestMessage;
            // For a 404 with reason phrase "Not Found", the result is an Error with Code 404 and
            // that message, wrapped under an "error" property.
            var error = new Error { Code = (int)response.StatusCode, Message = response.ReasonPhrase };
            return new JObject(new JProperty("error", JObject.FromObject(error)));
        }

        private static StreamReader CreateStreamReader(Stream stream, bool leaveOpen)
        {
            // UTF-8 is the default encoding, but a byte order mark in the body overrides it; the
            // buffer is 1024 bytes.
            return new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen);
        }
    }
}
