/*
 * Session-level source of the current user, with asynchronous logout and token-refresh requests.
 * It raises events when a token is refreshed, before and after logout, and when the connection
 * status changes.
 */
using System;
using System.Threading.Tasks;

namespace PelsaVik.Client.Auth.Contracts
{
  public interface IUserInfoProvider
  {
    Guid SessionId { get; }

    User? User { get; }

    event EventHandler<UserEventArgs> TokenRefreshed;

    event EventHandler LoggingOut;

    event EventHandler LoggedOut;

    event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

    Task LogoutAsync();

    Task RequestTokenRefreshAsync();

    bool IsOnline { get; }
  }
}
