/*
 * Decides which users the current user may see. An empty ID list yields nothing, and a null list
 * means every user. With multitenancy enabled only the current user is ever visible. Otherwise
 * users are loaded from the database and returned as they are when the token grants ViewUsers.
 * Failing that, they are narrowed to the other team members the current user holds ViewUsers for,
 * plus the current user.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users.Filtering;

public class VisibleUsersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly TeamMembersChecker _teamMembersChecker;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    public VisibleUsersChecker(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, IUserDatabase userDatabase, IMultitenancySettings multitenancySettings, TeamMembersChecker teamMembersChecker)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _teamMembersChecker = teamMembersChecker;
    }
    
    public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        // Passing null means no ID restriction: every user is loaded and then filtered by
        // permission.
        return await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck,
        CancellationToken cancellationToken = default)
    {
        // An empty array returns before any database or permission call, while a null array passes
        // on as "all users".
        if (userIdsToCheck?.Length == 0) return Array.Empty<ServerUser>();

        if (_multitenancySettings.Enabled)
        {
            // Under multitenancy the result holds at most the current user, either for a null list
            // or for a list that contains their ID.
            return userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId)
                ? new[] { _userAccessor.User }
                : Array.Empty<ServerUser>();
        }

        // User may always view himself
        if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
            return new[] { _userAccessor.User };
        
        // Only users the database returns can come back. Listed IDs with no stored user are
        // dropped, before any permission check.
        var users = userIdsToCheck == null
            ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)
            : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);

        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers)) return users;
        
        var otherTeamMembers = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);

        // Example: IDs [3, 5, 7] for current user 3, who may view team member 5, give users 3 and
        // 5. User 7 is dropped, and user 3 stays because the current ID is always appended.
        var returnUserIds = otherTeamMembers.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
        return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
    }
}
