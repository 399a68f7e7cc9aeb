using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Appends log lines to a file per day in the logs folder; also the logger provider of the
/// server's ILogger loggers.
/// </summary>
public class FileLoggerWriter : ILoggerProvider
{
    /// <summary>
    /// Created on each write, so logging goes on if the folder is removed while running.
    /// </summary>
    private readonly string _logsDir;
    private readonly object _syncRoot = new();

    public FileLoggerWriter(string logsDir)
    {
        _logsDir = logsDir;
        // Registers this instance as ApplicationLog.Writer; a later instance replaces it.
        ApplicationLog.Writer = this;
    }

    public void Write(string level, string category, string message)
    {
        // The date is local time, so the file switches at local midnight.
        var now = DateTime.Now;
        // Serializes appends from several threads so lines from different callers do not
        // interleave.
        lock (_syncRoot)
        {
            Directory.CreateDirectory(_logsDir);
            File.AppendAllText(Path.Combine(_logsDir, $"ServerLog-{now:yyyy-MM-dd}.txt"),
                $"{now:yyyy-MM-dd HH:mm:ss.fff} {level} {category}: {message}{Environment.NewLine}");
        }
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new FileLogger(this, categoryName);
    }

    public void Dispose()
    {
    }

    private sealed class FileLogger(FileLoggerWriter writer, string categoryName) : ILogger
    {
        /// <summary>
        /// Scopes are not recorded; callers get null to dispose.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Trace and Debug are dropped; Information and above are written.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            // The level is written as its upper-case name, for example "WARNING"; an exception
            // follows the message after a space, as its ToString.
            if (IsEnabled(logLevel))
                writer.Write(logLevel.ToString().ToUpperInvariant(), categoryName, formatter(state, exception) + (exception == null ? "" : " " + exception));
        }
    }
}
