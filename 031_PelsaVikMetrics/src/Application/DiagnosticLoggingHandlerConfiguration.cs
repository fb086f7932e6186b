using System;
using Microsoft.ApplicationInsights;

namespace PelsaVik.Metrics.Application
{
    /// <summary>
    /// What the diagnostic handlers log: locally through OnDebug/OnError, remotely as dependency
    /// telemetry through TelemetryClient, with the bodies only when LogContent is set.
    /// </summary>
    public class DiagnosticLoggingHandlerConfiguration
    {
        public Guid SessionId { get; set; }

        public bool LogContent { get; set; }

        public bool LogLocally { get; set; }

        public bool LogRemotely { get; set; }

        public TelemetryClient TelemetryClient { get; set; }

        public Action<string> OnDebug { get; set; }

        public Action<string, Exception> OnError { get; set; }
    }
}
