using System.Threading.Tasks;

namespace PelsaVik.Desktop.Auth
{
    /// <summary>
    /// An intended solution for setting up user-specific data stores during login
    /// </summary>
    public interface IUserEnvironmentInitializer
    {
        /// <summary>
        /// Initializes a user specific data store (if needed for the user)
        /// </summary>
        /// <param name="user">The user that is logging in</param>
        Task Initialize(User user);
    }
}
