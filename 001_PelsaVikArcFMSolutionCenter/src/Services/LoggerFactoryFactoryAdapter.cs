/*
 * Bridges Common.Logging to Serilog. The factory adapter hands out one SerilogLogger per requested
 * name, and each of them writes to the single Serilog ILogger given to the adapter's constructor.
 * Each logger first renders the message with the base class formatting, so the level, timestamp
 * and log name appear inside the text according to the flags. It then forwards that text to the
 * Serilog method that matches the Common.Logging level.
 */
using System;
using System.Text;

using Common.Logging;
using Common.Logging.Configuration;
using Common.Logging.Simple;

using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    public class LoggerFactoryFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
    {
        private readonly ILogger _loggerFactory;

        /// <summary>
        /// The cast to NameValueCollection selects that overload of the base constructor, since a
        /// bare null would not pick one.
        /// </summary>
        public LoggerFactoryFactoryAdapter(ILogger loggerFactory)
            : base((NameValueCollection)null)
        {
            _loggerFactory = loggerFactory;
        }

        /// <inheritdoc />
        protected override ILog CreateLogger(string name, LogLevel level, bool showLevel,
            bool showDateTime, bool showLogName, string dateTimeFormat)
        {
            return new SerilogLogger(name, level, showLevel, showDateTime, showLogName, dateTimeFormat, _loggerFactory);
        }

        private sealed class SerilogLogger : AbstractSimpleLogger
        {
            private readonly ILogger _logger;

            public SerilogLogger(string logName, LogLevel logLevel, bool showlevel, bool showDateTime, bool showLogName, string dateTimeFormat, ILogger logger)
                : base(logName, logLevel, showlevel, showDateTime, showLogName, dateTimeFormat)
            {
                _logger = logger;
            }

            /// <inheritdoc />
            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                var builder = new StringBuilder();
                // The log name, level and timestamp go into the text only when the matching flags
                // passed to the constructor are set.
                FormatOutput(builder, level, message, exception);

                // Trace and All both map to Verbose, Warn to Warning and Info to Information; Off
                // writes nothing, and any value outside the enum throws.
                switch (level)
                {
                    case LogLevel.Off:
                        break;
                    case LogLevel.Debug:
                        _logger.Debug(builder.ToString());
                        break;
                    case LogLevel.Trace:
                        _logger.Verbose(builder.ToString());
                        break;
                    case LogLevel.Error:
                        _logger.Error(builder.ToString());
                        break;
                    case LogLevel.Fatal:
                        _logger.Fatal(builder.ToString());
                        break;
                    case LogLevel.Warn:
                        _logger.Warning(builder.ToString());
                        break;
                    case LogLevel.Info:
                        _logger.Information(builder.ToString());
                        break;
                    case LogLevel.All:
                        _logger.Verbose(builder.ToString());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            }
        }
    }
}
