/*
 * Runs the app update check on a repeating timer. The timer is created in the constructor but
 * starts only once IApplicationReady reports that the app is ready. Each tick hops to the WPF
 * dispatcher at idle priority and calls IAppUpdate.CheckStatusAndUpdate with no configured
 * version, so the newest release is installed. Exceptions from the check are caught here, shown as
 * a notification and logged, so a failed check does not stop later ticks.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;
using Serilog;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Framework;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels.Notifications;

namespace PelsaVik.Desktop.Update
{
    /// <summary>
    /// Class that provides functionality to check for Application updates on a periodic basis.
    /// </summary>
    public class CheckForUpdatesModuleBase : ModuleBase, IDisposable
    {
        #region Fields

        private readonly IAppUpdate _appUpdate;
        private readonly Timer       _updateStatusTimer;

        private readonly INotificationService _notificationService;

        #endregion

        #region Constructor

        public CheckForUpdatesModuleBase(IAppUpdate appUpdate, INotificationService notificationService,
                                         IApplicationReady applicationReady, double updateIntervalinHours = 4 /* hour */)
        {
            ErrorHandlingExtensions.DefaultLogger.Debug("Constructing AppUpdateModule");

            _appUpdate = appUpdate;
            // The interval is in milliseconds, so the default of 4 hours becomes 14,400,000 ms.
            // AutoReset keeps its default, so ticks repeat.
            _updateStatusTimer = new Timer(TimeSpan.FromHours(updateIntervalinHours).TotalMilliseconds);
            _updateStatusTimer.Elapsed += CheckForUpdates;
            _notificationService = notificationService;

            applicationReady.ApplicationIsReady += ApplicationReady_ApplicationIsReady;
        }

        #endregion

        /// <summary>
        /// Starting the timer here rather than in the constructor means the first check happens one
        /// full interval after the app is ready.
        /// </summary>
        protected virtual void ApplicationReady_ApplicationIsReady(object sender, EventArgs e)
        {
            _updateStatusTimer.Start();
        }

        #region Methods

        public override void Setup()
        {
        }

        /// <summary>
        /// Timer call.
        /// </summary>
        /// <param name="sender">Sender of this event (the timer).</param>
        /// <param name="e">Event argument.</param>
        private void CheckForUpdates(object sender, ElapsedEventArgs e)
        {
            ErrorHandlingExtensions.DefaultLogger.Debug("Check for updates timer elapsed.");

            // Elapsed fires on a thread-pool thread, so the check is queued to the UI dispatcher,
            // where WPF windows and notifications can be touched.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(async () =>
            {
                await CheckForUpdates();
            }));
        }

        protected virtual async Task CheckForUpdates()
        {
            try
            {
                if (_appUpdate != null)
                {
                    // When the implementation is AppUpdateBase, a tick that overlaps a running
                    // check returns at once.
                    await _appUpdate?.CheckStatusAndUpdate();
                }
            }
            catch (Exception ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel(ex, nameof(CheckForUpdates)), true);
                ErrorHandlingExtensions.DefaultLogger.Error(ex, Properties.Resources.ErrorCheckingForAppUpdate);
            }
        }

        /// <summary>
        /// Dispose the locally constructed resources.
        /// </summary>
        public void Dispose()
        {
            _updateStatusTimer?.Dispose();
        }

        #endregion
    }
}
