/*
 * Chains handlers: sets outer's InnerHandler to inner and returns outer, so each request passes
 * through outer first.
 */
using System.Net.Http;

namespace PelsaVik.Desktop.Update
{
    public static class HttpMessageHandlerExtensions
    {
        public static HttpMessageHandler DecorateWith(this HttpMessageHandler inner, DelegatingHandler outer)
        {
            outer.InnerHandler = inner;
            return outer;
        }
    }
}
