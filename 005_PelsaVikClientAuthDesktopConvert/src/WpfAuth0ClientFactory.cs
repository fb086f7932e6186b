/*
 * Runs an interactive OpenID Connect sign-in with Duende's OidcClient. The factory makes one
 * client per domain and client id, and each LoginAsync call builds a fresh OidcClient that hands
 * its authorize URL to WebViewBrowser. The browser opens a WebView2 window on the UI thread,
 * watches its navigations and returns the redirect URL for OidcClient to exchange for tokens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Wpf;

namespace PelsaVik.Client.Auth.Desktop
{
    /// <summary>
    /// Creates sign-in clients that run the interactive OIDC code flow against the Auth0 domain in
    /// a WPF window.
    /// </summary>
    public class WpfAuth0ClientFactory : IAuth0ClientFactory
    {
        public IAuth0Client CreateClient(string domain, string clientId)
        {
            return new WpfAuth0Client(domain, clientId);
        }

        private class WpfAuth0Client : IAuth0Client
        {
            private readonly string _authority;
            private readonly string _clientId;

            public WpfAuth0Client(string domain, string clientId)
            {
                // The auth manager passes the domain without "https://"; a loopback domain keeps
                // its "http://".
                _authority = (domain.Contains("://") ? domain : "https://" + domain) + "/";
                _clientId = clientId;
            }

            public Task<LoginResult> LoginAsync(string connection, string scope, string audience)
            {
                var client = new OidcClient(new OidcClientOptions
                {
                    Authority = _authority,
                    ClientId = _clientId,
                    Scope = scope,
                    RedirectUri = _authority + "mobile",
                    Browser = new WebViewBrowser(),
                });

                // The connection and audience values are added to the front-channel authorize
                // request as extra query parameters.
                return client.LoginAsync(new LoginRequest
                {
                    FrontChannelExtraParameters = new Parameters
                    {
                        { "connection", connection },
                        { "audience", audience },
                    },
                });
            }
        }

        /// <summary>
        /// Shows the sign-in page in a window and ends when it navigates to the redirect address
        /// (success) or is closed (cancelled).
        /// </summary>
        private class WebViewBrowser : IBrowser
        {
            public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
            {
                // WPF windows and controls must be created on the dispatcher's thread. Unwrap
                // flattens the Task<Task<BrowserResult>>, so the caller awaits the sign-in itself
                // rather than just the dispatch.
                return Application.Current.Dispatcher.InvokeAsync(() => Show(options)).Task.Unwrap();
            }

            private static async Task<BrowserResult> Show(BrowserOptions options)
            {
                // Completed by whichever event happens first. TrySetResult ignores later calls, so
                // the Closed event raised by window.Close() after a success cannot turn the result
                // into UserCancel.
                var result = new TaskCompletionSource<BrowserResult>();
                var webView = new WebView2();
                var window = new Window
                {
                    Title = "Sign in",
                    Width = 600,
                    Height = 700,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = webView,
                };

                webView.NavigationStarting += (sender, e) =>
                {
                    // Case-insensitive prefix match on EndUrl. Cancelling stops the WebView2 from
                    // loading the redirect address, and the full URL, including its query, becomes
                    // the response.
                    if (e.Uri.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Cancel = true;
                        result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = e.Uri });
                        window.Close();
                    }
                };
                window.Closed += (sender, e) => result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });

                window.Show();
                // CoreWebView2 is null until this initialization completes, so Navigate must come
                // after it.
                await webView.EnsureCoreWebView2Async();
                webView.CoreWebView2.Navigate(options.StartUrl);
                return await result.Task;
            }
        }
    }
}
