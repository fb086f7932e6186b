/*
 * Builds and walks chains of HTTP message handlers. DecorateWith sets the outer handler's
 * InnerHandler and returns the outer one, so chained calls end at the outermost handler.
 * AsEnumerable yields from there inward until a non-delegating handler or a missing inner handler.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class HttpMessageHandlerExtensions
    {
        public static HttpMessageHandler DecorateWith(
            this HttpMessageHandler inner,
            DelegatingHandler outer)
        {
            outer.InnerHandler = inner;
            return outer;
        }

        public static IEnumerable<HttpMessageHandler> AsEnumerable(
            this HttpMessageHandler handler)
        {
            HttpMessageHandler current = handler;
            while (current != null)
            {
                yield return current;

                current = (current as DelegatingHandler)?.InnerHandler;
            }
        }
    }
}
