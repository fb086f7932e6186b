using System;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    /// Settings of one service client: its address, time-out and retry policy.
    /// </summary>
    public class Config
    {
        public string BaseUrl { get; set; }

        public TimeSpan? Timeout { get; set; }

        public int MaxRetryCount { get; set; } = 3;

        /// <summary>
        /// Milliseconds to wait before each retry.
        /// </summary>
        public int RequestRetryDelay { get; set; } = 500;
    }
}
