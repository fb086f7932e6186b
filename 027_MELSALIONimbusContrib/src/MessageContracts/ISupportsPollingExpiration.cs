using System;

namespace MELSALIO.Nimbus.Contrib.MessageContracts
{
    /// <summary>
    /// A command polled for until a deadline, which PollingExpirationAssigner sets to the time of
    /// its first handling plus PollingTimeToLive.
    /// </summary>
    public interface ISupportsPollingExpiration
    {
        DateTimeOffset? PollingExpiresOnUtc { get; set; }

        TimeSpan PollingTimeToLive { get; }
    }
}
