using System;
using System.Windows;
using System.Windows.Threading;

namespace PelsaVik.WindowsPresentation.Threading
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// Runs the action on the application's UI thread and waits for it; runs it in place when
        /// already there or when there is no application.
        /// </summary>
        public static void InvokeOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
        }
    }
}
