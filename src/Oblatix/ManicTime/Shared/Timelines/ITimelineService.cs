namespace Oblatix.ManicTime.Shared.Timelines;

public interface ITimelineService
{
    /// <summary>
    /// Null when no timeline has the key.
    /// </summary>
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken);

    Task DeleteTimelineAsync(string timelineKey, string reason, string? deletedBy = null, CancellationToken cancellationToken = default);
}
