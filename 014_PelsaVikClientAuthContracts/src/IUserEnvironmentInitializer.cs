/*
 * Asynchronously prepares the environment for a given user.
 */
using System.Threading.Tasks;

namespace PelsaVik.Client.Auth.Contracts
{
  public interface IUserEnvironmentInitializer
  {
    Task Initialize(User user);
  }
}
