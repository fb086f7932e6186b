/*
 * Maps the HttpVerb enum to System.Net.Http.HttpMethod instances for building requests.
 */
using System.Net.Http.Headers;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public static class HttpVerbExtensions
    {
        public static System.Net.Http.HttpMethod GetMethod(this HttpVerb verb)
        {
            switch (verb)
            {
                case HttpVerb.Get:
                    return System.Net.Http.HttpMethod.Get;
                case HttpVerb.Post:
                    return System.Net.Http.HttpMethod.Post;
                case HttpVerb.Put:
                    return System.Net.Http.HttpMethod.Put;
                case HttpVerb.Delete:
                    return System.Net.Http.HttpMethod.Delete;
                case HttpVerb.Head:
                    return System.Net.Http.HttpMethod.Head;
                // The enum's Option member becomes the standard "OPTIONS" method.
                case HttpVerb.Option:
                    return System.Net.Http.HttpMethod.Options;
                case HttpVerb.Patch:
                    // PATCH comes from one cached static instance, so every call returns the same
                    // object.
                    return Patch;
                case HttpVerb.Trace:
                    return System.Net.Http.HttpMethod.Trace;
                default:
                    // Unlisted values use the enum name in upper case. An undefined number yields
                    // its digits, so (HttpVerb)99 gives method "99".
                    return new System.Net.Http.HttpMethod(verb.ToString().ToUpper());
            }
        }

        private static readonly System.Net.Http.HttpMethod Patch = new System.Net.Http.HttpMethod("PATCH");
    }
}
