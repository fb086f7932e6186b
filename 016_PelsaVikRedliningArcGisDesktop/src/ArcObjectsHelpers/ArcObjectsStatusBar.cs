/*
 * Posts status-bar messages and progress-bar display onto the synchronization context captured at
 * construction, using a default context when none is current.
 */
using System;
using System.Threading;
using ESRI.ArcGIS.esriSystem;

namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers
{
    public class ArcObjectsStatusBar
    {
        private readonly SynchronizationContext _syncContext;
        private readonly IStatusBar _statusBar;

        public ArcObjectsStatusBar(IStatusBar statusBar)
        {
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
            _statusBar = statusBar ?? throw new ArgumentNullException(nameof(statusBar));
        }

        public void Message(string message)
        {
            _syncContext.Post(state => _statusBar.Message[0] = message, null);
        }

        public ArcObjectsDownloadProgressor ShowDownloadProgressor(string message)
        {
            // The bar is shown asynchronously with range 0..100 and step 1, but the progressor
            // wrapping ProgressBar is returned at once.
            _syncContext.Post(state => _statusBar.ShowProgressBar(message, 0, 100, 1, true), null);

            return new ArcObjectsDownloadProgressor(_statusBar.ProgressBar);
        }
    }
}
