using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamUpdater(IUserDatabase userDatabase, TeamDatabase teamDatabase, UserService userService)
{
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TeamDatabase _teamDatabase = teamDatabase;
    private readonly UserService _userService = userService;

    /// <summary>
    /// Each user keeps its primary team while that team can still be primary for it; otherwise
    /// it gets the first team that can, or none.
    /// </summary>
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        foreach (var user in users)
        {
            var currentTeam = teams.FirstOrDefault(a => a.TeamId == user.PrimaryTeamId);
            var primaryTeam = currentTeam != null && currentTeam.CanBePrimaryTeamForUser(user.UserId)
                ? currentTeam
                : teams.FirstOrDefault(a => a.CanBePrimaryTeamForUser(user.UserId));
            if (primaryTeam?.TeamId != user.PrimaryTeamId)
                await _userService.SetPrimaryTeamAsync(user.UserId, primaryTeam?.TeamId, cancellationToken).ConfigureAwait(false);
        }
    }
}
