using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// Timelines as documents, by timeline key.
/// </summary>
public class TimelineService : ITimelineService
{
    private const string Collection = "timelines";

    private readonly DocumentDatabase _documentDatabase;
    private readonly ILogger<TimelineService> _logger;

    public TimelineService(DocumentDatabase documentDatabase, ILogger<TimelineService> logger)
    {
        _documentDatabase = documentDatabase;
        _logger = logger;
    }

    public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<Timeline>(Collection, timelineKey, cancellationToken);
    }

    public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<Timeline>(Collection, cancellationToken);
    }

    public Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        // The timeline key is the document id.
        return _documentDatabase.SaveAsync(Collection, timeline.TimelineKey, timeline, cancellationToken);
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, string? deletedBy = null, CancellationToken cancellationToken = default)
    {
        await _documentDatabase.DeleteAsync(Collection, timelineKey, cancellationToken).ConfigureAwait(false);
        // Logged only after the delete succeeds; a null deletedBy is logged as "server".
        _logger.LogInformation("Timeline {TimelineKey} deleted by {DeletedBy}: {Reason}", timelineKey, deletedBy ?? "server", reason);
    }
}
