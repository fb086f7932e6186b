/*
 * Carries the user with an auth event; the user is null for logout.
 */
using System;
using PelsaVik.Client.Auth.Contracts;

namespace PelsaVik.Redlining.ArcGisDesktop.Authentication
{
    public class UserEventArgs : EventArgs
    {
        public User User { get; }

        public UserEventArgs(User user)
        {
            User = user;
        }
    }
}
