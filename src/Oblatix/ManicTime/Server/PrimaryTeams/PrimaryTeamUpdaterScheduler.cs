using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Runs the primary team update once after a delay. Schedules made while a run is still waiting
/// join that run; updates run one at a time.
/// </summary>
public class PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater)
{
    private readonly PrimaryTeamUpdater _primaryTeamUpdater = primaryTeamUpdater;
    private readonly object _syncRoot = new();
    private readonly SemaphoreSlim _updateLock = new(1, 1);
    private readonly CancellationTokenSource _stopping = new();
    private readonly HashSet<Task> _runs = new();
    private bool _isWaiting;

    public void Schedule(TimeSpan delay)
    {
        lock (_syncRoot)
        {
            if (_isWaiting || _stopping.IsCancellationRequested)
                return;

            _isWaiting = true;
            var run = RunAsync(delay);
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

    private async Task RunAsync(TimeSpan delay)
    {
        try
        {
            await Task.Delay(delay, _stopping.Token).ConfigureAwait(false);
            lock (_syncRoot)
                _isWaiting = false;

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
