/*
 * Derives speed, remaining time and percent complete for one transfer, timing from construction.
 */
using System;
using System.Diagnostics;

namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    internal class BlobTransferCalculator
    {
        private readonly long _totalBytes;
        private readonly Stopwatch _watch;

        public BlobTransferCalculator(long totalBytes)
        {
            _totalBytes = totalBytes;
            _watch = Stopwatch.StartNew();
        }

        public (double speed, TimeSpan timeRemaining) Calculate(long bytesTransferred)
        {
            // With no bytes yet, assumes 20 MiB/s to avoid dividing by zero; a 100 MiB total then
            // estimates 5 seconds.
            var speed = bytesTransferred > 0
                ? bytesTransferred / _watch.Elapsed.TotalSeconds
                : 20 * BinaryConstants.MiB;
            var timeRemaining = TimeSpan.FromSeconds((_totalBytes - bytesTransferred) / speed);
            return (speed, timeRemaining);
        }

        /// <summary>
        /// Truncates: 1023 of 1024 bytes reports 99.
        /// </summary>
        public int PercentComplete(long bytesTransferred) => (int) ((double) bytesTransferred / _totalBytes * 100);
    }
}
