using System;
using System.Threading.Tasks;

namespace PelsaVik.Desktop.Update
{
    /// <summary>
    /// Updater contract used by the periodic check module and the restarter.
    /// </summary>
    public interface IAppUpdate
    {
        /// <summary>
        /// An event that will contain information about update status changes.
        /// </summary>
        event EventHandler<AppUpdateStatusChangedEventArgs> AppUpdateStatusChanged;

        /// <summary>
        /// True when the application has been updated (or set to update on a restart).
        /// </summary>
        bool UpdateHasBeenApplied { get; }

        /// <summary>
        /// True while the update checking engine is running.
        /// </summary>
        bool IsCheckingForUpdates { get; }

        /// <summary>
        /// True while the update is running.
        /// </summary>
        bool IsUpdating { get; }

        /// <summary>
        /// After an update engine has evaluated the update, this property will describe last errors if any.
        /// </summary>
        Exception LastException { get; }

        /// <summary>
        /// Returns the installed Squirrel version as text, or the entry assembly version when the
        /// app is not installed or the lookup fails.
        /// </summary>
        string CurrentVersion();

        /// <summary>
        /// Checks for application version updates if the application has been successfully installed.  
        /// If Currently not installed (most development is this case), this method will do nothing when called.
        /// </summary>
        /// <returns></returns>
        Task CheckStatusAndUpdate(Version targetVersion = null);
    }
}
