/*
 * Declares an async login taking a connection, scope and audience, and yielding an OidcClient
 * LoginResult.
 */
using System.Threading.Tasks;
using Duende.IdentityModel.OidcClient;

namespace PelsaVik.Client.Auth
{
    public interface IAuth0Client
    {
        Task<LoginResult> LoginAsync(string connection, string scope, string audience);
    }
}
