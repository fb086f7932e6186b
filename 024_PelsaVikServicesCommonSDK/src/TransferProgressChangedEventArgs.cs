/*
 * Holds progress data for a transfer. The percentage goes to ProgressChangedEventArgs with no user
 * state, while the byte counts, speed and remaining time are stored as given, without checks or
 * derivation.
 */
using System;
using System.ComponentModel;

namespace PelsaVik.Services.Common.SDK
{
    public class TransferProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public long BytesSent { get; }
        public long TotalBytesToSend { get; }

        public double Speed { get; }

        public TimeSpan TimeRemaining { get; }

        public TransferProgressChangedEventArgs(long bytesSent, long totalBytesToSend, int progressPercentage,
            double speed, TimeSpan timeRemaining) : base(progressPercentage, null)
        {
            BytesSent = bytesSent;
            TotalBytesToSend = totalBytesToSend;
            Speed = speed;
            TimeRemaining = timeRemaining;
        }
    }
}
