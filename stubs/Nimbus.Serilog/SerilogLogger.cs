// Stand-in for Nimbus.Serilog (package not served): writes the bus's log through a Serilog logger.
using System;

namespace Nimbus.Configuration
{
    public static class SerilogBusBuilderConfigurationExtensions
    {
        public static BusBuilderConfiguration WithSerilogLogger(this BusBuilderConfiguration configuration, Serilog.ILogger logger) =>
            configuration.WithLogger(new SerilogLogger(logger));

        private class SerilogLogger : ILogger
        {
            private readonly Serilog.ILogger _logger;

            public SerilogLogger(Serilog.ILogger logger)
            {
                _logger = logger;
            }

            public void Debug(string format, params object[] args) => _logger.Debug(format, args);

            public void Info(string format, params object[] args) => _logger.Information(format, args);

            public void Error(Exception exception, string format, params object[] args) => _logger.Error(exception, format, args);
        }
    }
}
