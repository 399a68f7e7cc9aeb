namespace Oblatix.ManicTime.Server.Settings;

public class CustomWorkTimeOwnerFilter
{
    public int UserId { get; init; }

    /// <summary>
    /// UserId is 0 when not initialised, and then only entries with UserId 0 match.
    /// </summary>
    public bool IsOwnedWorkTimeSettings(CustomWorkTime customWorkTime)
    {
        return customWorkTime.UserId == UserId;
    }
}
