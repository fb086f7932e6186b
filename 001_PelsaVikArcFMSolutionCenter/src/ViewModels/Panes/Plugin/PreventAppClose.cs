using System;
using System.Reflection;
using System.Windows;

using Common.Logging;

using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.ViewModels.Notifications;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Plugin
{
    /// <summary> Prevents the main window from closing while an instance is alive. </summary>
    /// <remarks>
    /// This uses MainWindow and its close event and won't work in another application.
    /// </remarks>
    internal class PreventAppClose : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly INotificationService _notificationService;

        /// <summary> Creates a new instance of <see cref="PreventAppClose"/> </summary>
        public PreventAppClose(INotificationService service)
        {
            // Must run on the UI thread once MainWindow exists; the window then cannot close until
            // Dispose is called.
            _notificationService = service;
            Application.Current.MainWindow.Closing += MainWindow_Closing;
            IsAppAllowedToClose = false;
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _notificationService?.AddMessage(new InfoNotificationViewModel(Resources.Update_InProgress, NotificationType.Warning), true);
            Log.Info("Prevented close");
            // Every close attempt is cancelled and shows the warning again, for as long as the
            // handler stays attached.
            e.Cancel = true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Detaching the handler is the only way to let the window close again.
            Application.Current.MainWindow.Closing -= MainWindow_Closing;
            IsAppAllowedToClose = true;
        }

        /// <summary>
        /// Static, so it reflects the last constructed or disposed instance rather than a count of
        /// live ones.
        /// </summary>
        public static bool IsAppAllowedToClose { get; private set; } = true;
    }
}
