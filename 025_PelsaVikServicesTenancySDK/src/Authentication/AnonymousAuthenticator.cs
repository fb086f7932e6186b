/*
 * Implements the authenticator contract with a constant empty-string result and no I/O, and the
 * async form wraps that result in an already completed task.
 */
using PelsaVik.Services.Common.Security;
using System.Threading.Tasks;

namespace PelsaVik.Services.Tenancy.SDK.Authentication
{
    public class AnonymousAuthenticator : IAuthenticator
    {
        public string Authenticate()
        {
            return "";
        }

        public Task<string> AuthenticateAsync()
        {
            return Task.FromResult(Authenticate());
        }
    }
}
