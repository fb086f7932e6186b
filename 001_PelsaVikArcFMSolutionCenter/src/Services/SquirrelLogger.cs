/*
 * Adapts Squirrel's logger interface to Common.Logging. Each message goes through Write, which
 * drops anything below Level and maps the level to the matching Common.Logging call.
 */
using Squirrel.SimpleSplat;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// Writes Squirrel's log lines to the application's log.
    /// </summary>
    public class SquirrelLogger : IFullLogger
    {
        private readonly Common.Logging.ILog _log;

        public SquirrelLogger(Type type)
        {
            _log = Common.Logging.LogManager.GetLogger(type);
        }

        public LogLevel Level { get; set; } = LogLevel.Info;

        public void Write(string message, LogLevel logLevel)
        {
            // Relies on the enum's order: with the default Info, Debug messages are dropped, while
            // Info, Warn, Error and higher levels pass.
            if (logLevel < Level)
                return;
            switch (logLevel)
            {
                case LogLevel.Debug: _log.Debug(message); break;
                case LogLevel.Info: _log.Info(message); break;
                case LogLevel.Warn: _log.Warn(message); break;
                case LogLevel.Error: _log.Error(message); break;
                // Any level other than the four named ones, such as Fatal, goes to Fatal.
                default: _log.Fatal(message); break;
            }
        }

        public void Debug(string message) => Write(message, LogLevel.Debug);

        public void Info(string message) => Write(message, LogLevel.Info);

        public void Error(string message) => Write(message, LogLevel.Error);
    }
}
