using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Runs the primary team update once after a delay. Schedules made while a run is still waiting
/// join that run, which then starts at the earliest of their times; updates run one at a time.
/// </summary>
public class PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater)
{
    private readonly PrimaryTeamUpdater _primaryTeamUpdater = primaryTeamUpdater;
    private readonly object _syncRoot = new();
    private readonly SemaphoreSlim _updateLock = new(1, 1);
    private readonly CancellationTokenSource _stopping = new();
    private readonly HashSet<Task> _runs = new();
    private CancellationTokenSource? _waiting;
    private DateTime _dueTime;

    public void Schedule(TimeSpan delay)
    {
        lock (_syncRoot)
        {
            var dueTime = DateTime.UtcNow + delay;
            if (_stopping.IsCancellationRequested || (_waiting != null && dueTime >= _dueTime))
                return;

            _waiting?.Cancel();
            _waiting = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token);
            _dueTime = dueTime;
            var run = RunAsync(delay, _waiting);
            _runs.Add(run);
            run.ContinueWith(a => { lock (_syncRoot) _runs.Remove(a); }, TaskScheduler.Default);
        }
    }

    /// <summary>
    /// Cancels the waiting run and waits for a running update to end.
    /// </summary>
    public async Task StopAsync()
    {
        Task[] runs;
        lock (_syncRoot)
        {
            _stopping.Cancel();
            runs = _runs.ToArray();
        }

        await Task.WhenAll(runs).ConfigureAwait(false);
    }

    private async Task RunAsync(TimeSpan delay, CancellationTokenSource waiting)
    {
        try
        {
            await Task.Delay(delay, waiting.Token).ConfigureAwait(false);
            lock (_syncRoot)
            {
                if (_waiting == waiting)
                    _waiting = null;
            }

            await _updateLock.WaitAsync(_stopping.Token).ConfigureAwait(false);
            try
            {
                await _primaryTeamUpdater.UpdateAsync(CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                _updateLock.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }
}
