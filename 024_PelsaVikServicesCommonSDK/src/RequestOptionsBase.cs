using System;
using System.Collections.Specialized;
using System.Threading;
using System.Web;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    /// Base for per-call options; subclasses add query parameters by overriding
    /// AssignQueryParameters, and RequestUri merges them into whatever query the address already
    /// has.
    /// </summary>
    public abstract class RequestOptionsBase
    {
        /// <summary>
        /// Creates options with the default constructor and then applies configure; a null
        /// configure leaves the defaults as they are.
        /// </summary>
        public static T ConfiguredBy<T>(Action<T> configure)
            where T : RequestOptionsBase, new()
        {
            var options = new T();
            configure?.Invoke(options);
            return options;
        }

        /// <summary>
        ///     Get the Uri that will be called taking into account the configured ServiceResource if any and the query parameters
        ///     assigned to this RequestOptions
        /// </summary>
        /// <param name="uriString">The relative or absolute URI string to request against</param>
        /// <returns>The URI that will be called if this RequestOptions instance is passed in</returns>
        public Uri RequestUri(string uriString)
        {
            var uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
            return RequestUri(uri);
        }

        /// <summary>
        ///     Get the Uri that will be called taking into account the configured ServiceResource if any and the query parameters
        ///     assigned to this RequestOptions
        /// </summary>
        /// <param name="uri">The relative or absolute URI to request against</param>
        /// <returns>The URI that will be called if this RequestOptions instance is passed in</returns>
        public Uri RequestUri(Uri uri)
        {
            return RequestUri(null, uri);
        }

        public Uri RequestUri(ServiceClientBase client, string uriString)
        {
            var uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
            return RequestUri(client, uri);
        }

        public Uri RequestUri(ServiceClientBase client, Uri uri)
        {
            // Existing query pairs are parsed first, so a subclass that sets a name already
            // present replaces its value instead of adding a second copy.
            var uriModified = ModifiedUri(uri, builder =>
                                               {
                                                   NameValueCollection queryParms = HttpUtility.ParseQueryString(builder.Query);
                                                   AssignQueryParameters(queryParms);
                                                   builder.Query = queryParms.ToString();
                                               });

            // Without a client or a ServiceResource the merged address is returned as is, relative
            // or absolute.
            if (client?.ServiceResource == null)
                return uriModified;

            return new Uri(EnsurePathIncludesTrailingWhack(client.ServiceResource.Url), uriModified);
        }

        /// <summary>
        /// Default adds nothing, so the address keeps only the query it already had.
        /// </summary>
        protected virtual void AssignQueryParameters(NameValueCollection parameters)
        {
        }

        /// <summary>
        ///     Modifies the Uri by calling the given modifier passes in a <see cref="UriBuilder" />, handling the
        ///     case where the Uri is relative.
        /// </summary>
        /// <param name="uri">The original URI</param>
        /// <param name="modifier">An action that uses the provided Builder to modify the provided URI</param>
        /// <returns>A modified URI where the modifications are provided by the Modifier</returns>
        private static Uri ModifiedUri(Uri uri, Action<UriBuilder> modifier)
        {
            // UriBuilder only accepts absolute addresses, so a relative one is put on a
            // placeholder host for the edit and taken off again afterwards.
            var isRelativeUri = !uri.IsAbsoluteUri;
            if (isRelativeUri)
            {
                // Assign a fake absolute URI to the request Uri so we can use UriBuilder on it
                // This will get stripped off later
                uri = new Uri(FakeBaseUri, uri.OriginalString);
            }

            var builder = new UriBuilder(uri);
            modifier(builder);

            // Don't explicitly set a port on the URI if not specified, causes issues 
            // when adding additional query parameters/path segment later
            if (builder.Uri.IsDefaultPort)
                builder.Port = -1;

            uri = builder.Uri;

            // MakeRelativeUri strips the placeholder host, which returns the caller's relative
            // path with the new query attached.
            if (isRelativeUri)
            {
                // Make the Uri relative again if that's what it was originally
                uri = FakeBaseUri.MakeRelativeUri(uri);
            }

            return uri;
        }

        /// <summary>
        /// Rebuilds the address from scheme, authority and path only, so any query or fragment is
        /// dropped; a null address returns null.
        /// </summary>
        private static Uri EnsurePathIncludesTrailingWhack(Uri uri)
        {
            if (uri == null)
                return null;

            var absolutePath = uri.AbsolutePath;
            if (!string.IsNullOrEmpty(absolutePath) && !absolutePath.EndsWith("/"))
                absolutePath += "/";

            return new Uri(uri.Scheme + "://" + uri.Authority + absolutePath);
        }

        #region dummy

        private static readonly Uri FakeBaseUri = new Uri("https://base.com/");

        #endregion

        #region Common properties

        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        #endregion
    }
}
