/*
 * Carries the AppUpdateBase that raised AppUpdateStatusChanged and the UpdateHasBeenApplied value
 * it was set to, as read-only properties.
 */
using System;

namespace PelsaVik.Desktop.Update
{
    public sealed class AppUpdateStatusChangedEventArgs : EventArgs
    {
        public AppUpdateStatusChangedEventArgs(object sender, bool updateHasBeenApplied)
        {
            Sender = sender;
            UpdateHasBeenApplied = updateHasBeenApplied;
        }

        public object Sender { get; }

        public bool UpdateHasBeenApplied { get; }
    }
}
