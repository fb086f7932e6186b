/*
 * Event data for a request to show (true) or hide (false) the notification list.
 */
using System;

namespace PelsaVik.Client.Common.Notifications
{
    public class VisibilityEventArgs : EventArgs
    {
        public VisibilityEventArgs(bool show)
        {
            Show = show;
        }

        public bool Show { get; }
    }
}
