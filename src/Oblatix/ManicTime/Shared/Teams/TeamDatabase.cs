using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// Teams as documents; every save is published as a TeamSaved.
/// </summary>
public class TeamDatabase : IObservable<TeamSaved>
{
    private const string Collection = "teams";

    private readonly DocumentDatabase _documentDatabase;
    private readonly Subject<TeamSaved> _teamSaved = new();

    public TeamDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<Team>(Collection, cancellationToken);
    }

    /// <summary>
    /// A team with id 0 gets the next free id.
    /// </summary>
    public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        // The returned team carries the new id; the caller's record is unchanged.
        if (team.TeamId == 0)
            team = team with { TeamId = await _documentDatabase.GetNextIdAsync(Collection, cancellationToken).ConfigureAwait(false) };

        // The document id is the team id as a string.
        await _documentDatabase.SaveAsync(Collection, team.TeamId.ToString(), team, cancellationToken).ConfigureAwait(false);
        // Sent only after the save completes, so a failed save publishes nothing. Subscribers run
        // synchronously on the caller's thread before the method returns.
        _teamSaved.OnNext(new TeamSaved(team));
        return team;
    }

    public IDisposable Subscribe(IObserver<TeamSaved> observer)
    {
        return _teamSaved.Subscribe(observer);
    }
}
