/*
 * Restarts the application, but refuses while an update check is in progress and tells the user so
 * instead. A Squirrel install restarts through UpdateManager.RestartApp. A development run, or a
 * failed Squirrel restart, falls back to shutting down WPF and launching the current executable
 * again with the original command-line arguments. Errors are logged rather than thrown to the
 * caller.
 */
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using Squirrel;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using Serilog;
using PelsaVik.Desktop.Common.ViewModels.Notifications;

namespace PelsaVik.Desktop.Update
{
    public class SquirrelRestarter : IRestarter
    {
        protected IAppUpdate _appUpdate;
        protected INotificationService _notificationService;
        public SquirrelRestarter(IAppUpdate appUpdate, INotificationService notificationService = null)
        {
            _appUpdate = appUpdate;
            _notificationService = notificationService;
        }

        public void ShutdownAndRestartApplication(StartupEventArgs startupEventArgs)
        {
            try
            {
                // A null IAppUpdate means there is no update guard, so the restart goes ahead.
                if (_appUpdate != null && _appUpdate.IsCheckingForUpdates)
                {
                    _notificationService?.AddMessage(new InfoNotificationViewModel(Properties.Resources.Update_InProgress, Client.Common.Notifications.NotificationType.Blocking), true);
                    ErrorHandlingExtensions.DefaultLogger.Information(Properties.Resources.Update_InProgress);
                    return;
                }

                ErrorHandlingExtensions.DefaultLogger.Information(Properties.Resources.Restart_Start);
                Restart(startupEventArgs);
            }
            catch (Exception e)
            {
                ErrorHandlingExtensions.DefaultLogger.Error(e, "Restart failed.");
            }
        }

        /// <summary>
        /// Virtual, so derived restarters can replace the restart mechanism while keeping the
        /// in-progress guard.
        /// </summary>
        protected virtual void Restart(StartupEventArgs startupEventArgs)
        {
            if (SquirrelHelper.IsSquirrelInstalledApplication())
            {
                try
                {
                    UpdateManager.RestartApp();
                }
                catch (Exception e)
                {
                    ErrorHandlingExtensions.DefaultLogger.Error(e, "Error restarting via Squirrel.");
                    ManualRestart(startupEventArgs);
                }
            }
            else
            {
                ManualRestart(startupEventArgs);
            }
        }

        private static void ManualRestart(StartupEventArgs startupEventArgs)
        {
            var args = startupEventArgs?.Args;
            var sb = new StringBuilder();

            if (args != null)
            {
                foreach (var t in args)
                {
                    sb.Append(t);
                    sb.Append(" ");
                }
            }

            var arguments = sb.ToString().Trim();

            // Shutdown must run on the UI thread, so it is invoked synchronously through the
            // dispatcher before the new process starts.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.Shutdown();
            });

            // Uses the current process's module path when it is available, and otherwise the
            // location of the WPF resource assembly.
            Process.Start(Process.GetCurrentProcess()?.MainModule?.FileName ?? Application.ResourceAssembly.Location,
                arguments);
        }
    }
}
