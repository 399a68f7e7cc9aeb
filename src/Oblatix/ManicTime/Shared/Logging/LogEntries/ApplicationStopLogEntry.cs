namespace Oblatix.ManicTime.Shared.Logging.LogEntries;

public class ApplicationStopLogEntry : LogEntry
{
    public override string ToString() => "Application stopped.";
}
