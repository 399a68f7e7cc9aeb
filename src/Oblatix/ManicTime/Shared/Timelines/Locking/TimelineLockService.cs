using Oblatix.ManicTime.Shared.AsyncHelpers;

namespace Oblatix.ManicTime.Shared.Timelines.Locking;

/// <summary>
/// One update at a time per timeline; a wait longer than the timeout gives up with a
/// TimeoutException.
/// </summary>
public class TimelineLockService
{
    private readonly AsyncLockWithKey _locks = new(externallyLockAcquisition: true);

    public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        try
        {
            return await _locks.AcquireAsync(timelineKey, timeoutSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            throw new TimeoutException($"Timeline {timelineKey} stayed locked for more than {timeout}.");
        }
    }
}
