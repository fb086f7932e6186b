using System;
using System.ComponentModel;

namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    /// <inheritdoc />
    public class BlobTransferProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>The number of bytes transferred.</summary>
        public long BytesSent { get; }

        /// <summary>The total number of bytes to be transferred.</summary>
        public long TotalBytesToSend { get; }

        /// <summary>The transfer speed in bytes per second.</summary>
        public double Speed { get; }

        /// <summary>The amount of time left until the transfer completes.</summary>
        public TimeSpan TimeRemaining { get; }

        /// <inheritdoc />
        public BlobTransferProgressChangedEventArgs(
            long bytesSent,
            long totalBytesToSend,
            int progressPercentage,
            double speed,
            TimeSpan timeRemaining)
            : base(progressPercentage, userState: null)
        {
            // Speed is in bytes per second and BytesSent never exceeds TotalBytesToSend when the
            // reported progress stays within the stream length.
            BytesSent = bytesSent;
            TotalBytesToSend = totalBytesToSend;
            Speed = speed;
            TimeRemaining = timeRemaining;
        }
    }
}
