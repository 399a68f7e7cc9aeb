using Oblatix.ManicTime.Shared.Logging.LogEntries;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// The server's log; it goes to the FileLoggerWriter that was created last.
/// </summary>
public static class ApplicationLog
{
    public static FileLoggerWriter? Writer { get; internal set; }

    public static void WriteInfo(string message)
    {
        Writer?.Write("INFO", "Application", message);
    }

    public static void WriteInfo(string format, params object?[] args)
    {
        WriteInfo(string.Format(format, args));
    }

    public static void WriteInfo(LogEntry entry)
    {
        WriteInfo(entry.ToString());
    }

    public static void WriteError(Exception exception)
    {
        Writer?.Write("ERROR", "Application", exception.ToString());
    }
}
