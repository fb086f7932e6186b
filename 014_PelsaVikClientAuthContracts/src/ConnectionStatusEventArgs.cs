/*
 * Event data recording whether the user is online, fixed at construction and read-only afterward.
 */
using System;

namespace PelsaVik.Client.Auth.Contracts
{
  public class ConnectionStatusEventArgs : EventArgs
  {
    public ConnectionStatusEventArgs(bool isUserOnline)
    {
      IsUserOnline = isUserOnline;
    }

    public bool IsUserOnline { get; }
  }
}
