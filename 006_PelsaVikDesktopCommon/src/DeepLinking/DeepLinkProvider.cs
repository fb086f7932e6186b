using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using PelsaVik.Client.DeepLinking;

namespace PelsaVik.Desktop.Common.DeepLinking
{
    /// <summary>
    /// Usage:
    /// <code>
    /// _container.Register&lt;IDeepLinkProvider&lt;TDeepLinkArgs&gt;, DeepLinkProvider&lt;TDeepLinkArgs&gt;&gt;(Lifestyle.Singleton);
    /// </code>
    /// </summary>
    /// <typeparam name="TDeepLinkArgs"></typeparam>
    public class DeepLinkProvider<TDeepLinkArgs> : IDeepLinkProvider<TDeepLinkArgs> where TDeepLinkArgs : IDeepLinkArgs
    {
        private Uri _uri;
        /// <inheritdoc cref="IDeepLinkProvider{TDeepLinkArgs}.ProcessDeepLinkArgs"/>
        public void ProcessDeepLinkArgs(string[] startupArgs)
        {
            // Process commandline arguments.
            if (startupArgs.Length > 1)
            {
                try
                {
                    // A bad URI is ignored, leaving DeepLinkRequested false; JSON errors from
                    // mismatched args are not caught here.
                    _uri = new Uri(startupArgs[1].Trim());

                    // Parse url params
                    var queryParams = HttpUtility.ParseQueryString(_uri.Query);

                    // Map all url params to a dictionary of <string,string>
                    var parameters = queryParams.Cast<string>().ToDictionary(k => k, v => queryParams[v]);

                    // Convert dictionary to json string.
                    var json = JsonConvert.SerializeObject(parameters);

                    // Map json string to object of type TDeepLinkArgs using its properties.
                    // Advantage of this approach is that implementation is generic and
                    // doesn't have to be changed for new app specific deep link.
                    // App specific deep link object must implement IDeepLinkArgs. 
                    var deepLinkArgs = JsonConvert.DeserializeObject<TDeepLinkArgs>(json);

                    // Cache the original arguments and uri
                    deepLinkArgs.RawArgs = startupArgs;
                    deepLinkArgs.RawUri = _uri;

                    // Assigned last so DeepLinkArgs is never a partially initialised object.
                    DeepLinkArgs = deepLinkArgs;
                }
                catch (UriFormatException)
                {
                    // Uri not in proper format, just continue.
                }
            }
        }

        /// <inheritdoc cref="IDeepLinkProvider{TDeepLinkArgs}.DeepLinkRequested"/>
        public bool DeepLinkRequested => _uri != null;

        /// <inheritdoc cref="IDeepLinkProvider{TDeepLinkArgs}.DeepLinkArgs"/>
        public TDeepLinkArgs DeepLinkArgs { get; private set; }
    }
}
