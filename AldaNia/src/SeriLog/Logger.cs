using System;
using System.IO;
using Serilog;

namespace AldaNia.SeriLog
{
    /// <summary>
    /// Writes every call through Serilog to a log file beside the program, at the level its method names.
    /// </summary>
    public class Logger : IDWLogger
    {
        private readonly Serilog.Core.Logger _log;

        public Logger()
            : this(Path.Combine(AppContext.BaseDirectory, "Logs", "AldaNia.log"))
        {
        }

        public Logger(string logFile)
        {
            _log = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(logFile, rollingInterval: RollingInterval.Day, shared: true)
                .CreateLogger();
        }

        public void LogDebug(string message) => _log.Debug(message);

        public void LogInfo(string message) => _log.Information(message);

        public void LogWarning(string message) => _log.Warning(message);

        public void LogError(string message) => _log.Error(message);
    }
}
