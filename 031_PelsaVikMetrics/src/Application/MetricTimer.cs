using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace PelsaVik.Metrics.Application
{
    /// <summary>
    /// Times the block it is created for; on Dispose the elapsed milliseconds are sent as a metric
    /// of that name, with the properties added meanwhile, through the active telemetry configuration.
    /// </summary>
    public sealed class MetricTimer : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public MetricTimer(string name)
        {
            _name = name;
        }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void Dispose()
        {
            _stopwatch.Stop();
            new TelemetryClient(TelemetryConfiguration.Active).TrackMetric(_name, _stopwatch.Elapsed.TotalMilliseconds, Properties);
        }
    }
}
