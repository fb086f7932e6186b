/*
 * Supplies a credential string, async or blocking, that CacheAsideRoleMapper parses as an
 * Authorization header.
 */
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.Security
{
    public interface IAuthenticator
    {
        Task<string> AuthenticateAsync();
        string Authenticate();
    }
}
