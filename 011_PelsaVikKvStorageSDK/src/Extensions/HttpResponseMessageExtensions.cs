using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.SDK.Exceptions;

// ReSharper disable once CheckNamespace
namespace PelsaVik.KvStorage.SDK.Extensions
{
    /// <summary>
    /// Helpers that turn an HTTP reply into a model object, failing rather than returning partial
    /// data for error or non-JSON replies.
    /// </summary>
    internal static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Read the contents of the HTTP message
        /// </summary>
        /// <typeparam name="T">The type of model object to create from the response's content.</typeparam>
        /// <param name="response">The HTTP response.</param>
        /// <returns>The HTTP response content as the specified type.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="response"/> is <see langword="null"/>.</exception>
        /// <exception cref="DetailedHttpRequestException">Thrown if the response has a non 2XX response.</exception>
        /// <exception cref="NotSupportedException">Thrown if the response content is not JSON.</exception>
        public static async Task<T> ReadContentAsync<T>(this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // The status is checked before the content type, so an error body is never
            // deserialized, even when it is JSON.
            if (!response.IsSuccessStatusCode)
            {
                throw new DetailedHttpRequestException(response);
            }

            // Assumes the reply carries a Content-Type header; a reply without one fails here
            // instead of reaching the unsupported media type branch.
            var mediaType = response.Content.Headers.ContentType.MediaType;
            // Compared case-insensitively against the bare media type, so a charset parameter such
            // as "application/json; charset=utf-8" still matches.
            if (mediaType.ToLowerInvariant() == JsonMediaType)
            {
                var serializer = JsonSerializer.CreateDefault();

                // Both readers are disposed after deserializing, which also disposes the content
                // stream.
                using (var textReader = new StreamReader(await response.Content.ReadAsStreamAsync().ConfigureAwait(false)))
                using (var jsonTextReader = new JsonTextReader(textReader))
                {
                    return serializer.Deserialize<T>(jsonTextReader);
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported media type: {mediaType}");
            }
        }

        // ReSharper disable once InconsistentNaming
        private const string JsonMediaType = "application/json";
    }
}
