namespace Oblatix.ManicTime.Shared.Timelines;

public class TimelineFilter
{
    public int userId { get; init; }

    public bool IsOwnedTimeline(Timeline timeline)
    {
        return timeline.OwnerId == userId;
    }
}
