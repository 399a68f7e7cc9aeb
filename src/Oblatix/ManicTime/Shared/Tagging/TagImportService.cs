using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Shared.Tagging;

public class TagImportService
{
    private readonly ITimelineService _timelineService;

    public TagImportService(ITimelineService timelineService)
    {
        _timelineService = timelineService;
    }

    /// <summary>
    /// Copies the source's tag entities into the target under new entity ids.
    /// </summary>
    public async Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode mode, CancellationToken cancellationToken)
    {
        // Source entities without a valid time interval are not imported.
        var imported = source.Entities
            .Where(a => ActivityTimeInterval.FromValues(a.Values) != null)
            .Select(a => a with { EntityId = Guid.NewGuid().ToString("N") })
            .ToArray();
        var importedIntervals = imported.Select(a => ActivityTimeInterval.FromValues(a.Values)!).ToArray();

        // In Overwrite mode target entities that overlap any imported interval are dropped; those
        // with no interval are kept. Other modes keep the whole target.
        var kept = mode == TagMode.Overwrite
            ? target.Entities.Where(a => ActivityTimeInterval.FromValues(a.Values) is not { } interval
                                         || !importedIntervals.Any(interval.Overlaps))
            : target.Entities;

        // Kept entities come first, then imported ones; the timeline is saved in one call.
        await _timelineService.SaveTimelineAsync(target with { Entities = [.. kept, .. imported] }, cancellationToken).ConfigureAwait(false);
    }
}
