/*
 * On startup, schedules a primary-team update after ten seconds and starts reacting to team saves.
 * On shutdown, it stops the observer before stopping the scheduler.
 */
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamsStartupService(
    PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler,
    PrimaryTeamSavedObserver primaryTeamSavedObserver) : IStartupService
{
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    private readonly PrimaryTeamSavedObserver _primaryTeamSavedObserver = primaryTeamSavedObserver;

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(10));
        _primaryTeamSavedObserver.Start();
        
        return Task.FromResult<StartupServiceStartResult>(StartupServiceStartResult.Success);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // Stopping the observer first keeps new team saves from scheduling work on a scheduler
        // that is being stopped.
        _primaryTeamSavedObserver.Stop();
        await _primaryTeamUpdaterScheduler.StopAsync();
    }
}
