namespace Oblatix.ManicTime.Shared.Timelines;

public class TimelineFilter
{
    public int UserId { get; init; }

    /// <summary>
    /// UserId defaults to 0, so an unset filter only matches timelines owned by 0.
    /// </summary>
    public bool IsOwnedTimeline(Timeline timeline)
    {
        return timeline.OwnerId == UserId;
    }
}
