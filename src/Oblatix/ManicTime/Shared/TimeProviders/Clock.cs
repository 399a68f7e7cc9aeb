namespace Oblatix.ManicTime.Shared.TimeProviders;

public class Clock
{
    /// <summary>
    /// One shared clock on the system time provider.
    /// </summary>
    public static Clock System { get; } = new(TimeProvider.System);

    private readonly TimeProvider _timeProvider;

    public Clock(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// The local time now.
    /// </summary>
    public DateTime DateTimeNow()
    {
        // The result has DateTimeKind.Unspecified, not Local.
        return _timeProvider.GetLocalNow().DateTime;
    }
}
