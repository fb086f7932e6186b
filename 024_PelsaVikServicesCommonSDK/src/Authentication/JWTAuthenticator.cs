/*
 * Adds a fixed bearer token; nothing is fetched or renewed.
 */
using System.Threading.Tasks;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    /// Sends a token the caller already holds.
    /// </summary>
    public class JWTAuthenticator : IAuthenticator
    {
        private readonly string _jwt;

        public JWTAuthenticator(string jwt)
        {
            _jwt = jwt;
        }

        public Task<string> AuthenticateAsync() => Task.FromResult(Authenticate());

        /// <summary>
        /// Returns the same value on every call, so an expired token is still sent.
        /// </summary>
        public string Authenticate() => "Bearer " + _jwt;
    }
}
