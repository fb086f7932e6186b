/*
 * Login source that authenticates for the named services and returns a user or null; it also
 * exposes connection, display and strategy names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelsaVik.Client.Auth.Contracts
{
  public interface IProvider
  {
    Task<User?> LoginAsync(IEnumerable<string> serviceNames);

    string ConnectionName { get; }

    string DisplayName { get; }

    string Strategy { get; }
  }
}
