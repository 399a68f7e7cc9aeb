/*
 * Turns each TeamSaved event into a request on PrimaryTeamUpdaterScheduler with a one-second
 * delay, handled on the task pool. Stop disposes and clears the subscription, so a later Start can
 * subscribe again.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver(
    IObservable<TeamSaved> teamSavedObservable,
    PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler)
{
    private readonly IObservable<TeamSaved> _teamSavedObservable = teamSavedObservable;
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    private IDisposable? _subscription;

    public void Start()
    {
        // A second Start call is ignored while a subscription exists.
        if (_subscription != null)
            return;

        _subscription = _teamSavedObservable
            .ObserveOn(Schedulers.TaskPool)
            .Subscribe(_ => _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1)));
    }

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }
}
