using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.Teams;

public class TeamMembersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly TeamDatabase _teamDatabase;

    public TeamMembersChecker(IUserAccessor userAccessor, TeamDatabase teamDatabase)
    {
        _userAccessor = userAccessor;
        _teamDatabase = teamDatabase;
    }

    /// <summary>
    /// The other members of the teams in which the current user holds the operation.
    /// </summary>
    public async Task<TeamMember[]> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var currentUserId = _userAccessor.User.UserId;
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // A team counts only when the current user's own membership lists the operation. A null
        // Operations list counts as not holding it. A member who shares several such teams appears
        // once per team.
        return teams
            .Where(team => team.Members.Any(a => a.UserId == currentUserId && a.Operations?.Contains(operation) == true))
            .SelectMany(team => team.Members)
            .Where(a => a.UserId != currentUserId)
            .ToArray();
    }
}
