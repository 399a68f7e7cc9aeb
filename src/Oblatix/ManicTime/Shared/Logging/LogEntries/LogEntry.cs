namespace Oblatix.ManicTime.Shared.Logging.LogEntries;

public abstract class LogEntry
{
}
