using Common.Logging;
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.Reflection;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.WindowsPresentation.Data;
using Common.Logging.Configuration;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings
{
    [Export(typeof(LogsLinkViewModel))]
    public class LogsLinkViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private readonly INotificationService _notificationService;

        [ImportingConstructor]
        public LogsLinkViewModel(INotificationService notificationService)
        {
            _notificationService = notificationService;

            OpenLogsCommand = new DelegateCommand(OpenLogs);
        }

        public DelegateCommand OpenLogsCommand { get; set; }

        public void OpenLogs()
        {
            // The declaring type is used to locate the assembly this class lives in.
            var declaringType = MethodBase.GetCurrentMethod().DeclaringType;
            var assemblyPath = declaringType.Assembly.Location;
            // The log folder sits next to that assembly. For example,
            // C:\App\PelsaVik.ArcFMSolutionCenter.dll becomes C:\App\logs. If the path does
            // not contain that file name, it is passed to explorer unchanged.
            var logPath = assemblyPath.Replace("PelsaVik.ArcFMSolutionCenter.dll", "logs");
            try
            {
                Process.Start(Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe", logPath);
            }
            catch (Exception e)
            {
                // A failure to start explorer is reported as a notification instead of being
                // thrown to the view.
                _notificationService.AddMessage(
                    new ErrorNotificationMessage("Unable to open logs folder", e, "OpenLogs"), true);
            }
        }
    }
}
