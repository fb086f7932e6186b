/*
 * Exception for authentication failures that can carry the user it concerns, which may be null.
 */
using System;

namespace PelsaVik.Client.Auth.Contracts
{
  public class AuthException : Exception
  {
    public User User { get; }

    public AuthException(
      string message,
      Exception? innerException = null,
      User? user = null)
      : base(message, innerException)
    {
      User = user;
    }
  }
}
