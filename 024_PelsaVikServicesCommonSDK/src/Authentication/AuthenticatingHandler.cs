/*
 * A stage in the HttpClient pipeline that adds an Authorization header taken from an
 * authenticator, which can be set or replaced at any time.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    /// Puts the authenticator's header value on each request; an empty value sends no header.
    /// </summary>
    public class AuthenticatingHandler : DelegatingHandler
    {
        /// <summary>
        /// Null until SetAuthenticator is called; while it is null, requests go out unchanged.
        /// </summary>
        private IAuthenticator _authenticator;

        public void SetAuthenticator(IAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Read once into a local, so a concurrent SetAuthenticator cannot change it between
            // the null check and the call.
            var authenticator = _authenticator;
            if (authenticator != null)
            {
                var header = await authenticator.AuthenticateAsync().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(header))
                {
                    // Parse expects a scheme followed by a value, such as "Bearer abc", the form
                    // the authenticators return.
                    request.Headers.Authorization = AuthenticationHeaderValue.Parse(header);
                }
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
