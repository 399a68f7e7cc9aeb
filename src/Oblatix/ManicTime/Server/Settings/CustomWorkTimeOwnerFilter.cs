namespace Oblatix.ManicTime.Server.Settings;

public class CustomWorkTimeOwnerFilter
{
    public int userId { get; init; }

    public bool IsOwnedWorkTimeSettings(CustomWorkTime customWorkTime)
    {
        return customWorkTime.UserId == userId;
    }
}
