/*
 * Holds the retry settings read by Retry and RetryAsync. The defaults give a single attempt and
 * never exclude an exception from retrying.
 */
using System;

namespace PelsaVik.Desktop.Common.Extensions
{
    public class RetryOnErrorPolicy
    {
        private static readonly int DefaultMaxRetry = 0;
        /// <summary>
        /// The wait before attempt n is this value times n: 3000, 6000, 9000 ms.
        /// </summary>
        private static readonly int DefaultRetryWaitTimeFactorInMilliseconds = 3000;
        private static readonly Func<Exception, bool> DefaultShouldNotRetry = e => false;

        public int MaxRetry { get; set; } = DefaultMaxRetry;
        public int RetryWaitTimeFactorInMilliseconds { get; set; } = DefaultRetryWaitTimeFactorInMilliseconds;
        public Func<Exception, bool> ShouldNotRetry { get; set; } = DefaultShouldNotRetry;
    }

}
