/*
 * Event data that gives handlers a user-info provider, fixed at construction.
 */
using System;

namespace PelsaVik.Client.Auth.Contracts
{
  public class UserEventArgs : EventArgs
  {
    public UserEventArgs(IUserInfoProvider userInfoProvider)
    {
      UserInfoProvider = userInfoProvider;
    }

    public IUserInfoProvider UserInfoProvider { get; }
  }
}
