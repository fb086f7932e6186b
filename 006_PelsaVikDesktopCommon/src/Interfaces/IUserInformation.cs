/*
 * Exposes the current username and an event signalling logout.
 */
using System;

namespace PelsaVik.Desktop.Common.Interfaces
{
    public interface IUserInformation
    {
        string Username { get; }

        event EventHandler Logout;
    }
}
