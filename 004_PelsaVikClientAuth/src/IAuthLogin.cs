/*
 * Declares async fetching of login providers, and async login with a given IProvider.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PelsaVik.Client.Auth.Contracts;

namespace PelsaVik.Client.Auth
{
    public interface IAuthLogin
    {
        Task<IEnumerable<IProvider>> GetConnectionsAsync();

        Task LoginAsync(IProvider provider);
    }
}
