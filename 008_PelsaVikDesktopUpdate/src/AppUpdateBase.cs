/*
 * Checks a Squirrel release feed over HTTP and installs newer releases. It can cap the installed
 * version at an operator-chosen version, and it tracks progress flags and tells users and
 * listeners what happened. The constructor registers Squirrel's install, update and uninstall
 * hooks when the app runs from a Squirrel install. CheckStatusAndUpdate then creates an
 * UpdateManager, lets ConfiguredUpdateFactory filter the releases it found and lets
 * UpdateVerification decide whether to go on; it then either updates to the newest release or
 * applies the filtered set. An interlocked flag stops checks from overlapping, and a main-window
 * Closing handler, attached only while a check runs, cancels closing while IsUpdating is true.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Squirrel;
using Serilog;
using System.Diagnostics;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.ViewModels.Notifications;

namespace PelsaVik.Desktop.Update
{
    public abstract class AppUpdateBase : IAppUpdate
    {
        private readonly string _updateUrl;
        /// <summary>
        /// Backing field for UpdateHasBeenApplied. After construction it is written only through
        /// the property setter, so each change raises AppUpdateStatusChanged.
        /// </summary>
        private bool _updateHasBeenApplied;

        private readonly INotificationService _notificationService;

        /// <summary>
        /// The manager for the check in progress. It is kept in a field so MainWindow_Closing can
        /// dispose it, and the using block in CheckStatusAndUpdate also disposes it when the check
        /// ends.
        /// </summary>
        private UpdateManager _mgr;

        /// <summary>
        /// Factory for an optional logging handler that is passed to every downloader. When it is
        /// null, requests go through the plain client handler.
        /// </summary>
        private Func<DelegatingHandler> _loggingDelegationHandler;
        /// <summary>
        /// Holds 1 while a check runs and 0 otherwise. It is an int rather than a bool so that
        /// Interlocked.Exchange can set and test it in one atomic step.
        /// </summary>
        private int _isCheckingForUpdates = 0;

        protected AppUpdateBase(string updateUrl, Func<DelegatingHandler> loggingDelegationHandler, INotificationService notificationService = null)
        {
            _notificationService = notificationService;
            _loggingDelegationHandler = loggingDelegationHandler;

            _updateUrl = updateUrl;
            _updateHasBeenApplied = false;

            // The hooks are registered only when Update.exe sits one folder above the entry
            // assembly, so development runs skip Squirrel entirely.
            if (SquirrelHelper.IsSquirrelInstalledApplication())
            {
                // A short-lived manager, used only to read IsInstalledApp and AppDirectory for the
                // hooks. It is disposed at the end of this block.
                using var mgr = new UpdateManager(updateUrl, urlDownloader: new HttpClientFileDownloaderWithLogging(_loggingDelegationHandler));

                if (mgr.IsInstalledApp)
                {
                    // The callbacks, in order: first install creates Start Menu and desktop
                    // shortcuts; update runs DoAdditionalUpgradeSteps with the install root and
                    // the new version; obsoleted does nothing; uninstall removes the shortcuts;
                    // and every run sets the process AppUserModelId.
                    SquirrelAwareApp.HandleEvents(
                        (v, t) => { t.CreateShortcutForThisExe(ShortcutLocation.StartMenu | ShortcutLocation.Desktop); },
                        (v, t) => { DoAdditionalUpgradeSteps(mgr.AppDirectory, v); },
                        null,
                        (v, t) => { t.RemoveShortcutForThisExe(ShortcutLocation.StartMenu | ShortcutLocation.Desktop); },
                        (v, t, _) => { t.SetProcessAppUserModelId(); });
                }
            }
        }

        /// <summary>
        /// Same as the main constructor but with no logging handler, so downloads use the bare
        /// client handler.
        /// </summary>
        protected AppUpdateBase(string updateUrl, INotificationService notificationService = null)
            : this(updateUrl, null, notificationService)
        {
        }

        /// <summary>
        /// Hook for derived classes, called from Squirrel's update callback with the app's root
        /// directory and the version being installed. The base version does nothing.
        /// </summary>
        protected virtual void DoAdditionalUpgradeSteps(string rootDirectory, SemanticVersion v)
        { }

        public event EventHandler<AppUpdateStatusChangedEventArgs> AppUpdateStatusChanged;

        /// <summary>
        /// Setting this property, even to the value it already has, always raises
        /// AppUpdateStatusChanged with the new value.
        /// </summary>
        public bool UpdateHasBeenApplied
        {
            get => _updateHasBeenApplied;
            set
            {
                _updateHasBeenApplied = value;
                OnAppUpdateStatusChanged(value);
            }
        }
        /// <summary>
        /// SquirrelRestarter reads this flag and refuses to restart while a check is running.
        /// </summary>
        public bool IsCheckingForUpdates
        {
            get => _isCheckingForUpdates == 1;
        }
        /// <summary>
        /// True only between StartUpdateNotification and EndUpdateNotification, that is, while
        /// releases are being downloaded and applied, not during the plain check.
        /// </summary>
        public bool IsUpdating { get; private set; }
        public Exception LastException { get; private set; }

        /// <summary>
        /// Handle the window possibly closing in the middle of an update.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while an update is being applied, so the process is not shut
            // down mid-apply; the user gets a blocking notice instead.
            if (IsUpdating)
            {
                _notificationService?.AddMessage(new InfoNotificationViewModel(Properties.Resources.Update_InProgress, Client.Common.Notifications.NotificationType.Blocking), true);
                ErrorHandlingExtensions.DefaultLogger.Information(Properties.Resources.Update_InProgress);
                e.Cancel = true;
            }
            else
            {
                // When no update is being applied, the window may close, and the check's manager
                // is released.
                _mgr?.Dispose();
            }
        }

        private void OnAppUpdateStatusChanged(bool updateHasBeenApplied)
        {
            AppUpdateStatusChanged?.Invoke(this, new AppUpdateStatusChangedEventArgs(this, updateHasBeenApplied));
        }

        /// <summary>
        /// Each caller gets its own manager and downloader and is responsible for disposing them.
        /// </summary>
        private UpdateManager NewUpdateManager()
        {
            return new UpdateManager(_updateUrl, urlDownloader: new HttpClientFileDownloaderWithLogging(_loggingDelegationHandler));
        }

        /// <summary>
        /// Gets the current version installed.
        /// Handles the case if the assembly is not installed via Squirrel.
        /// </summary>
        /// <returns></returns>
        public string CurrentVersion()
        {
            // Read up front as the fallback for runs outside Squirrel, or for when Squirrel
            // throws.
            var entryAssemblyAssemblyVersion = Assembly.GetEntryAssembly().GetName().Version;

            try
            {
                using var mgr = NewUpdateManager();
                // A manager can exist even when the app is not installed; in that case execution
                // falls through to the assembly version.
                if (mgr.IsInstalledApp)
                {
                    return mgr.CurrentlyInstalledVersion().ToString();
                }
            }
            catch (Exception e)
            {
                LastException = e;
                LogError(e, "Getting Current Version");
            }

            // Fallback: the entry assembly's version, converted to a SemanticVersion.
            return new SemanticVersion(entryAssemblyAssemblyVersion).ToString();
        }

        /// <summary>
        /// Logs an error unless its message contains Squirrel's not-installed text, in any letter
        /// case, which is the expected outcome in development runs.
        /// </summary>
        private static void LogError(Exception someError, string action)
        {
            // this is ok
            if (someError.Message.ToLower().Contains("not a squirrel-installed app"))
            {
                return;
            }

            ErrorHandlingExtensions.DefaultLogger.Error(someError, action);
        }

        /// <summary>
        /// The main method of this class. Checks for updates, and if it finds those it decodes
        /// the operator defined version that the client is supposed to be on, and then it determines
        /// the newest version that is available that does not exceed the operator preference version.
        /// It then updates to that version and applies the package. The updates are downloaded via
        /// HTTP from the updateUrl defined/configured in the constructor. 
        /// </summary>
        public async Task CheckStatusAndUpdate(Version configuredVersion = null)
        {
            // only allow one update check at a time, this should not happen more than once every few days
            if (Interlocked.Exchange(ref _isCheckingForUpdates, 1) != 0) return;

            // The Closing guard is attached only if a WPF main window exists, so a check can also
            // run before any window is created.
            if (Application.Current != null 
                && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Closing += MainWindow_Closing;
            }

            var hasUpdates = false;
            try
            {
                // Assigned to the field so that MainWindow_Closing can reach the manager while the
                // check is in progress.
                using (_mgr = NewUpdateManager())
                {
                    // When the app is not installed, state is cleared and the method returns
                    // quietly; the finally block still detaches the handler and resets the flag.
                    if (!_mgr.IsInstalledApp)
                    {
                        LastException = null;
                        IsUpdating = false;
                        return;
                    }

                    ErrorHandlingExtensions.DefaultLogger.Debug("Checking for updates.");
                    var updates = await _mgr.CheckForUpdate();
                    // Null when no version is configured. Otherwise it holds the found releases
                    // filtered to the configured version or earlier, or null if none fit.
                    var configuredUpdate = ConfiguredUpdate(configuredVersion, updates);

                    // Example: with configuredVersion 2.3 and a filtered result of null, this
                    // gives false, so nothing is downloaded even if newer releases exist.
                    hasUpdates = UpdateVerification.ShouldUpdateApp(updates, configuredUpdate, configuredVersion);

                    if (hasUpdates)
                    {
                        StartUpdateNotification();

                        // ConfiguredUpdate returns null for a null version, and a configured
                        // version with a null filter result never reaches this point. So this
                        // branch runs exactly when no version is configured, and UpdateApp then
                        // moves to the newest release.
                        if (configuredVersion == null && configuredUpdate == null)
                        {
                            await _mgr.UpdateApp();
                            UpdateHasBeenApplied = true;
                        }
                        else
                        {
                            await ApplyUpdate(_mgr, configuredUpdate);
                            UpdateHasBeenApplied = true;
                        }
                    }
                    else
                    {
                        ErrorHandlingExtensions.DefaultLogger.Debug("No updates.");
                    }
                }

                // Cleared before EndUpdateNotification, because that method shows the completion
                // notice only when LastException is null.
                LastException = null;
                EndUpdateNotification(hasUpdates, true);
            }
            catch (Exception e)
            {
                // make this quit quietly like others
                if (e.Message.ToLower().Contains("not a squirrel-installed app"))
                {
                    return;
                }

                // Stored before rethrowing, so callers that swallow the exception can still read
                // it through IAppUpdate.
                LastException = e;

                _notificationService?.AddMessage(new ErrorNotificationViewModel(e, nameof(CheckStatusAndUpdate)), false);
                LogError(e, "Checking Status and Updating the App");
                EndUpdateNotification(hasUpdates, false);
                // Rethrown to the caller; CheckForUpdatesModuleBase, for example, catches it and
                // reports it again.
                throw;
            }
            finally
            {
                // Runs on every path that got past the interlocked guard, including the early
                // not-installed return, so the flag is always released.
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Closing -= MainWindow_Closing;
                }

                // allow for another update
                _ = Interlocked.Exchange(ref _isCheckingForUpdates, 0);
            }
        }

        /// <summary>
        /// Configures an UpdateInfo based on requested version.
        /// See <see cref="ConfiguredUpdateFactory.ConfigureUpdateInfo(UpdateInfo, Version)"/> for details.
        /// </summary>
        /// <remarks>If configured version is null then return null, otherwise configure.</remarks>
        /// <param name="configuredVersion"></param>
        /// <param name="updates"></param>
        /// <returns></returns>
        private static UpdateInfo ConfiguredUpdate(Version configuredVersion, UpdateInfo updates)
        {
            return configuredVersion == null
                ? null
                : ConfiguredUpdateFactory.ConfigureUpdateInfo(updates, configuredVersion);
        }

        /// <summary>
        /// Marks the start of the apply phase, during which closing the main window is cancelled.
        /// </summary>
        private void StartUpdateNotification()
        {
            IsUpdating = true;

            _notificationService?.AddMessage(new InfoNotificationViewModel(Properties.Resources.Update_Start, NotificationType.Blocking), true);
            ErrorHandlingExtensions.DefaultLogger.Information(Properties.Resources.Update_Start);
        }

        private void EndUpdateNotification(bool hasUpdates, bool completionSuccess)
        {
            IsUpdating = false;

            // The end notice appears only for a run that succeeded and actually updated. A failed
            // or no-op run just clears IsUpdating.
            if (hasUpdates && completionSuccess)
            {
                if (_notificationService != null && LastException == null)
                {
                    _notificationService.AddMessage(new InfoNotificationViewModel(Properties.Resources.Update_End, NotificationType.Blocking), true);
                }

                ErrorHandlingExtensions.DefaultLogger.Information(Properties.Resources.Update_End);
            }
        }

        /// <summary>
        /// Used for the configured-version path. It downloads exactly the filtered ReleasesToApply,
        /// applies them, then re-registers the uninstaller entry; the value returned by
        /// ApplyReleases is not used.
        /// </summary>
        private async Task ApplyUpdate(IUpdateManager updateManager, UpdateInfo updateInfo)
        {
            await updateManager.DownloadReleases(updateInfo.ReleasesToApply);
            _ = await updateManager.ApplyReleases(updateInfo);
            await updateManager.CreateUninstallerRegistryEntry();
        }
    }
}
