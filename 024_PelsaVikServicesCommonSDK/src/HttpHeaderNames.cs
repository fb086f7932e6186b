/*
 * Shared names of the conditional If-Match and If-None-Match headers.
 */
namespace PelsaVik.Services.Common.SDK
{
    public static class HttpHeaderNames
    {
        public static readonly string IfMatch = "If-Match";
        public static readonly string IfNoneMatch = "If-None-Match";
    }
}
