/*
 * Adapts an ArcObjects step progressor to IProgress<int> and marshals updates onto the
 * synchronization context captured at construction. Report posts position changes without waiting,
 * while Complete hides the bar synchronously.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Common.Logging;
using ESRI.ArcGIS.esriSystem;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;

namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers
{
    public class ArcObjectsDownloadProgressor : IProgress<int>
    {
        private static readonly ILog Log = LogManager.GetLogger<ArcObjectsDownloadProgressor>();

        private const int HResultOutOfPresentRange = -2147352566;
        private readonly SynchronizationContext _syncContext;
        private readonly IStepProgressor _progressor;

        public ArcObjectsDownloadProgressor(IStepProgressor progressor)
        {
            // With no current context, the default one runs posted callbacks on the thread pool.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
            _progressor = progressor;
        }

        public void Report(int value)
        {
            _syncContext.Post(state => SetPosition(_progressor, value), null);
        }

        public void Complete()
        {
            _syncContext.Send(state => _progressor.Hide(), null);
        }

        private int _loggedOutOfRangeCount;

        /// <summary>
        /// A COM failure carrying the constant's error code is swallowed only while the value lies
        /// inside MinRange..MaxRange, for example 50 in 0..100. Any other failure propagates, and
        /// only the first swallowed failure per instance is logged.
        /// </summary>
        private void SetPosition(IStepProgressor progressor, int value)
        {
            bool WithinRange() => value >= progressor.MinRange && value <= progressor.MaxRange;

            try
            {
                progressor.Position = value;
            }
            catch (COMException e) when (e.HResult == HResultOutOfPresentRange && WithinRange())
            {
                var count = Interlocked.Increment(ref _loggedOutOfRangeCount);
                if (count <= 1)
                {
                    Log.Warn("Failed to set step progressor position -- ignored", e);
                }
            }
        }
    }
}
